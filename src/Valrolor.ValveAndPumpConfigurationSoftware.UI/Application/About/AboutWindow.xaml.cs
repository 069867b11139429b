using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Valrolor.Common;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.About;

/// <summary>
/// The window is used to display information about the currently used application version.
/// It also allows to create a software dump.
/// </summary>
public partial class AboutWindow
{
	#region Construction and destruction

	/// <summary>
	/// Initializes a new instance of the <see cref="AboutWindow"/> class.
	/// </summary>
	public AboutWindow()
	{
		// This call is required by the designer.
		this.InitializeComponent();

		// Preset GZipCompressedStatusReport button.
		// ----------------------------------------
		this.createSoftwareDumpButton.Click += (object s, RoutedEventArgs a) =>
		{
			SaveFileDialog dialog = new SaveFileDialog
			{
				DefaultExt = "dat",
				Filter = "(*.dat)|*.dat",
			};

			if (dialog.ShowDialog(this) == true)
			{
				// FileMode.Create truncates an existing file, so saving under the same name
				// replaces the earlier dump.
				using (FileStream file = File.Open(dialog.FileName, FileMode.Create))
				{
					using (GZipStream gzipStream = new GZipStream(file, CompressionMode.Compress))
					{
						// The usings dispose innermost first: the writer flushes into the GZip
						// stream, which then writes its trailer before the file closes; reordering
						// them would leave a truncated archive.
						using (StreamWriter writer = new StreamWriter(gzipStream))
						{
							writer.WriteLine("### Status Reporter Reports ###");
							writer.WriteLine(string.Empty);

							writer.WriteLine(Valrolor.Common.StatusReporter.Current.Report());

							writer.WriteLine(string.Empty);
							writer.WriteLine(string.Empty);

							writer.WriteLine("### Logger ###");
							writer.WriteLine(string.Empty);

							foreach (var logEntry in App.CurrentApp.MemoryLogHandler.LogEntries)
							{
								writer.WriteLine(logEntry.ToString());
							}
						}
					}
				}

				File.Delete(dialog.FileName + ".tmp");
			}
		};

		// Preset SoftwareUpdate Button.
		// ----------------------------------------
		this.SoftwareUpdateButton.Click += (object sender, RoutedEventArgs args) =>
		{
			// The address is read from the button caption, so the caption must stay the download
			// page address from the resources.
			string updateUrl = (this.SoftwareUpdateButton.Content).ToString();
			Process.Start(new ProcessStartInfo
			{
				FileName = updateUrl,
				UseShellExecute = true
			});
		};

		// Preset ApplicationInstruction Button.
		// ----------------------------------------
		this.ApplicationInstructionButton.Click += (object sender, RoutedEventArgs args) =>
		{
			string instructionPageUrl = Properties.Resources.AboutWindow_ApplicationInstructionPage;
			Process.Start(new ProcessStartInfo
			{
				FileName = instructionPageUrl,
				UseShellExecute = true
			});
		};

		// Preset OkButton.
		// ----------------------------------------
		this.OkButton.Click += (object s, RoutedEventArgs a) => {
			this.Close();
		};
	}

	#endregion

	#region Event-Overrides

	/// <summary>
	/// This method is called when the window is initialized.
	/// Reads information of the application an fills them to controls.
	/// </summary>
	/// <param name="args"><see cref="EventArgs"/> that contains the event data.</param>
	protected override void OnInitialized(EventArgs args)
	{
		base.OnInitialized(args);

		// Fill VersionText by product name and product version.
		FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

		// The product name is shown as is and also decides the release tag appended below.
		this.VersionText.Text = fvi.ProductName;
		StringBuilder sb = new StringBuilder();
		sb.Append(fvi.ProductMajorPart);
		sb.Append(".");
		sb.Append(fvi.ProductMinorPart);
		sb.Append(".");
		sb.Append(fvi.ProductBuildPart);

		// Only the first matching tag is appended, checked in this order against the upper-cased
		// product name.
		if (this.VersionText.Text.ToUpper().Contains("BETA"))
		{
			sb.Append(" BETA");
		}
		else if (this.VersionText.Text.ToUpper().Contains("ALPHA"))
		{
			sb.Append(" ALPHA");
		}
		else if (this.VersionText.Text.ToUpper().Contains("RC"))
		{
			sb.Append(" RC");
		}
		else if (this.VersionText.Text.ToUpper().Contains("TEST"))
		{
			sb.Append(" ");
			// A TEST tag copies the rest of the product name from the tag onward in its original
			// case; e.g. product name "Tool Test 2" with version 4.1.7 gives "4.1.7 Test 2".
			sb.Append(this.VersionText.Text.Substring(this.VersionText.Text.ToUpper().IndexOf("TEST")));
		}

		this.SoftwareVersionText.Text = sb.ToString();
	}

	#endregion
}
