/*
 * Converts the embedded Hat icon resource into a PNG stream, wraps it as a WPF bitmap frame, then
 * shows the main installer window using that icon.
 */
using System.IO;
using System.Windows;
using System.IO.Compression;

namespace AnimeVisionInstaller
{
	public partial class App : Application
	{
		frmMain Base;
		System.Windows.Media.Imaging.BitmapFrame icona = null;
		void Application_Startup(object sender, StartupEventArgs e)
		{
			MemoryStream memoria = new MemoryStream();
			global::AnimeVisionInstaller.Properties.Resources.Hat.ToBitmap().Save(memoria, System.Drawing.Imaging.ImageFormat.Png);
			icona = System.Windows.Media.Imaging.BitmapFrame.Create(memoria);
			Base = new frmMain();
			Base.Icon = icona;
			Base.Show();			
		}
	}
}
