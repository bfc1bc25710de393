using System.Threading.Tasks;

namespace SelmeZa.Services
{
    /// <summary>
    /// Barcode scanning that each platform implements.
    /// </summary>
    public interface ScanService
    {
        Task<string> StartScanAsync();
    }
}
