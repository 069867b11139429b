/*
 * Builds the hydraulic symbol image for a device model from PNG files embedded in this assembly,
 * selected by the configuration's symbol source and symbol number. The loaded bitmap has its pure
 * white pixels made transparent and is converted into a WPF BitmapImage. The image is rebuilt
 * whenever either of those two configuration properties changes, and a flag enlarges the displayed
 * size. A multi-value converter creates a new view model from the first bound value.
 */
using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Hardware
{
    public class HardwareViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for ShowBigHardwareSymbol; false means the normal size.
        /// </summary>
        private bool _showBigHardwareSymbol;

        public HardwareViewModel(IHydraulicDeviceModel deviceModel)
        {
            DeviceModel = deviceModel;
            // With no device model or no configuration, SymbolImage stays null and no change
            // handler is attached.
            if (DeviceModel?.DeviceConfiguration != null)
            {
                SymbolImage = CreateSymbolImage(DeviceModel);
                // Only changes to the symbol source or the symbol number affect the resource name,
                // so other property changes are ignored.
                DeviceModel.DeviceConfiguration.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "SymbolSource" || a.PropertyName == "SymbolSourceNumber")
                    {
                        // The image is created and the notification raised on the application
                        // dispatcher thread, which owns the WPF objects the bindings use; Invoke
                        // blocks the caller until this has finished.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            SymbolImage = CreateSymbolImage(DeviceModel);
                            // SymbolImage has a plain private setter that raises nothing, so the
                            // change is announced here.
                            OnPropertyChanged(nameof(SymbolImage));
                        });
                    }
                };
            }
        }

        public IHydraulicDeviceModel DeviceModel { get; private set; }

        public BitmapImage SymbolImage { get; private set; }

        public bool ShowBigHardwareSymbol
        {
            get { return _showBigHardwareSymbol; }
            set
            {
                // Width and height are derived from this flag, so all three names are announced
                // together, and only when the value actually changes.
                if (value != _showBigHardwareSymbol)
                {
                    _showBigHardwareSymbol = value;
                    OnPropertyChanged(nameof(ShowBigHardwareSymbol));
                    OnPropertyChanged(nameof(HardwareSymbolWidth));
                    OnPropertyChanged(nameof(HardwareSymbolHeight));
                }
            }
        }

        public double HardwareSymbolWidth
        {
            // Example: 90 when small, 90 × 2.5 = 225 when big; the height below goes from 36 to
            // 90.
            get { return 90 * (ShowBigHardwareSymbol ? 2.5 : 1); }
        }
        public double HardwareSymbolHeight
        {
            get { return 36 * (ShowBigHardwareSymbol ? 2.5 : 1); }
        }

        private BitmapImage CreateSymbolImage(IHydraulicDeviceModel deviceModel)
        {
            string resourceKey = GetResourceFileName(deviceModel);
            // A null key means the symbol source matched none of the known folders; checking the
            // manifest list first gives null instead of loading a missing resource.
            if (resourceKey == null || !Assembly.GetExecutingAssembly().GetManifestResourceNames().Contains(resourceKey))
            {
                return null;
            }

            using (Stream imageStreamSource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceKey))
            {
                if (imageStreamSource == null)
                {
                    return null;
                }

                // The resource is decoded with System.Drawing so its pixels can be read and
                // rewritten before it is handed to WPF.
                using (var bitmap = new System.Drawing.Bitmap(imageStreamSource))
                {
                    using (var stream = new MemoryStream())
                    {
                        using (var transparentBitmap = MakeBitmapTransparent(bitmap))
                        {
                            // Saving as PNG keeps the alpha channel written by
                            // MakeBitmapTransparent.
                            transparentBitmap.Save(stream, ImageFormat.Png);
                            // The stream must be rewound after writing, or BitmapImage would start
                            // reading at its end.
                            stream.Seek(0, SeekOrigin.Begin);
                            BitmapImage bitmapImage = new BitmapImage();
                            bitmapImage.BeginInit();
                            // OnLoad makes EndInit read the whole stream at once, so the image
                            // stays usable after the using blocks dispose the MemoryStream.
                            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                            bitmapImage.StreamSource = stream;
                            bitmapImage.EndInit();

                            return bitmapImage;
                        }
                    }
                }
            }
        }

        private string GetResourceFileName(IHydraulicDeviceModel deviceModel)
        {
            // D3 pads the number to three digits; source Ei with number 7 gives
            // "Valrolor.ValveAndPumpConfigurationSoftware.UI.Resources.Hydraulikschema.Ei.007.png".
            string fileName = string.Format("{0:D3}.png", deviceModel.DeviceConfiguration.SymbolSourceNumber);
            string schemaResourceName = "Valrolor.ValveAndPumpConfigurationSoftware.UI.Resources.Hydraulikschema.{0}." + fileName;

            // Each of the four known sources picks its own resource folder; any other value leaves
            // the method returning null.
            switch (deviceModel.DeviceConfiguration.SymbolSource)
            {
                case ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations.DeviceConfiguration.HydraulicSymbolSource.Ee:
                    return string.Format(schemaResourceName, "Ee");
                case ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations.DeviceConfiguration.HydraulicSymbolSource.Ei:
                    return string.Format(schemaResourceName, "Ei");
                case ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations.DeviceConfiguration.HydraulicSymbolSource.Ie:
                    return string.Format(schemaResourceName, "Ie");
                case ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations.DeviceConfiguration.HydraulicSymbolSource.Ii:
                    return string.Format(schemaResourceName, "Ii");
            }

            return null;
        }

        private System.Drawing.Bitmap MakeBitmapTransparent(System.Drawing.Bitmap originalBitMap)
        {
            // The new bitmap has the same size as the original, and every pixel is written by the
            // loops below.
            var transparentBitmap = new System.Drawing.Bitmap(originalBitMap.Width, originalBitMap.Height);
            for (int x = 0; x < originalBitMap.Width; x++)
            {
                for (int y = 0; y < originalBitMap.Height; y++)
                {
                    var pixel = originalBitMap.GetPixel(x, y);
                    // Only fully opaque pure white (all four channels 255) becomes transparent; a
                    // pixel such as 254, 255, 255 is copied unchanged.
                    if (pixel.A == 0xFF && pixel.R == 0xFF && pixel.G == 0xFF && pixel.B == 0xFF)
                    {
                        transparentBitmap.SetPixel(x, y, System.Drawing.Color.Transparent);
                    }
                    else
                    {
                        transparentBitmap.SetPixel(x, y, pixel);
                    }
                }
            }

            return transparentBitmap;
        }
    }

    public class HardwareViewModelConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the first binding value is used; any further values are ignored, and anything
            // that is not a HydraulicDeviceModel gives null.
            if (values.Length >= 1)
            {
                if (values[0] is HydraulicDeviceModel deviceModel)
                {
                    // Each conversion builds a new view model, so a rebinding creates a fresh
                    // image and a fresh change handler.
                    return new HardwareViewModel(deviceModel);
                }
            }

            return null;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The binding is one-way; converting back is not supported.
            throw new NotSupportedException();
        }
    }
}
