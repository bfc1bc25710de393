/*
 * Android side of the shared scan service; StartScanAsync returns null rather than a task.
 */
using System.Threading.Tasks;
using SelmeZa.Droid.Services;
using SelmeZa.Services;

namespace SelmeZa.Droid.Services
{
    public class BarCodeScanService : ScanService
    {
        public Task<string> StartScanAsync()
        {
            return null;
        }
    }
}
