/*
 * Splash screen window that shows a version line built from the executing assembly's file version
 * and, once loaded, saves a picture of itself to disk. On Loaded it renders the element named
 * border into a 96 dpi PNG sized to the window and overwrites SplashScreen.png; OnInitialized
 * fills the VersionString text block before that.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;


namespace Valrolor.ValveAndPumpConfigurationSoftware.UI
{
    public partial class SplashScreenWindow : Window
    {
        public SplashScreenWindow()
        {
            this.InitializeComponent();

            this.Loaded += (sender, args) =>
            {
                //render the splash screen into the existing image file
                int dpi = 96;
                // The relative path is resolved against the process's current working directory,
                // four levels up, not against the executable's folder.
                string filename = System.IO.Path.Combine(new DirectoryInfo(@".\..\..\..\..\").FullName, "SplashScreen.png");
                if (!File.Exists(filename))
                {
                    // Only an existing file is overwritten; if it is absent the handler throws
                    // instead of creating it.
                    throw new Exception("Error file not existing " + filename + " ");
                }
                // ActualWidth and ActualHeight are truncated to whole pixels; at 96 dpi one
                // device-independent unit equals one pixel.
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)ActualWidth, (int)ActualHeight, dpi, dpi, PixelFormats.Pbgra32);
                rtb.Render(border);
                PngBitmapEncoder png = new PngBitmapEncoder();
                png.Frames.Add(BitmapFrame.Create(rtb));
                using (Stream stm = File.Create(filename))
                {
                    png.Save(stm);
                }
            };
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            //get the version number from the assembly info.
            var productName = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;
            var versionString = new System.Text.StringBuilder("Version "); 
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            versionString.Append(fileVersionInfo.ProductMajorPart);
            versionString.Append(".");
            versionString.Append(fileVersionInfo.ProductMinorPart);
            // Else-if chain: only the first marker found, in the order BETA, ALPHA, TEST, RC, is
            // used, with a fixed upper-case suffix; e.g. 2.3.4 with name "Foo rc1" gives "Version
            // 2.3.4 RC".
            if (productName.ToUpper().Contains("BETA"))
            {
                versionString.Append(".");
                versionString.Append(fileVersionInfo.ProductBuildPart);
                versionString.Append(" BETA");
            }
            else if (productName.ToUpper().Contains("ALPHA"))
            {
                versionString.Append(".");
                versionString.Append(fileVersionInfo.ProductBuildPart);
                versionString.Append(" ALPHA");
            }
            else if (productName.ToUpper().Contains("TEST"))
            {
                versionString.Append(".");
                versionString.Append(fileVersionInfo.ProductBuildPart);
                versionString.Append(" TEST");
            }
            else if (productName.ToUpper().Contains("RC"))
            {
                versionString.Append(".");
                versionString.Append(fileVersionInfo.ProductBuildPart);
                versionString.Append(" RC");
            }

            VersionString.Text = versionString.ToString();
        }

    }
}
