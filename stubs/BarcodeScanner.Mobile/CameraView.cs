// Stand-in for BarcodeScanner.Mobile's camera view (not served here, and a camera is a device): the
// view and the members ScanPage uses. A barcode reaches it only when the device reads one
// (the device console's `scan CODE` calls Detect), and only while it is scanning.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace BarcodeScanner.Mobile
{
    public enum CameraFacing { Back, Front }

    [Flags]
    public enum BarcodeFormats
    {
        Code128 = 1, Ean13 = 32, QRCode = 256
    }

    public class BarcodeResult
    {
        public string DisplayValue { get; set; }
    }

    public class OnDetectedEventArg : EventArgs
    {
        public List<BarcodeResult> BarcodeResults { get; set; }
    }

    public static class Methods
    {
        /// <summary>The formats the camera is to read; here it reads whatever code the device hands it.</summary>
        public static void SetSupportBarcodeFormat(BarcodeFormats formats) { }
    }

    public class CameraView : View
    {
        public static readonly BindableProperty TorchOnProperty = BindableProperty.Create(nameof(TorchOn), typeof(bool), typeof(CameraView), false);
        public static readonly BindableProperty CameraFacingProperty = BindableProperty.Create(nameof(CameraFacing), typeof(CameraFacing), typeof(CameraView), CameraFacing.Back);
        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(CameraView), true);
        public static readonly BindableProperty ZoomProperty = BindableProperty.Create(nameof(Zoom), typeof(float), typeof(CameraView), 0f);
        public static readonly BindableProperty VibrationOnDetectedProperty = BindableProperty.Create(nameof(VibrationOnDetected), typeof(bool), typeof(CameraView), true);
        public static readonly BindableProperty ScanIntervalProperty = BindableProperty.Create(nameof(ScanInterval), typeof(int), typeof(CameraView), 500);

        public bool TorchOn { get => (bool)GetValue(TorchOnProperty); set => SetValue(TorchOnProperty, value); }
        public CameraFacing CameraFacing { get => (CameraFacing)GetValue(CameraFacingProperty); set => SetValue(CameraFacingProperty, value); }
        public bool IsScanning { get => (bool)GetValue(IsScanningProperty); set => SetValue(IsScanningProperty, value); }
        public float Zoom { get => (float)GetValue(ZoomProperty); set => SetValue(ZoomProperty, value); }
        public bool VibrationOnDetected { get => (bool)GetValue(VibrationOnDetectedProperty); set => SetValue(VibrationOnDetectedProperty, value); }
        public int ScanInterval { get => (int)GetValue(ScanIntervalProperty); set => SetValue(ScanIntervalProperty, value); }

        public event EventHandler<OnDetectedEventArg> OnDetected;

        /// <summary>The camera reads a barcode; false when it is not scanning.</summary>
        public bool Detect(string code)
        {
            if (!IsScanning)
                return false;
            OnDetected?.Invoke(this, new OnDetectedEventArg { BarcodeResults = new List<BarcodeResult> { new BarcodeResult { DisplayValue = code } } });
            return true;
        }
    }
}
