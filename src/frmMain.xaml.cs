/*
 * Runs a WPF installer window. The user picks a folder and a database variant. Install reads a
 * five-line manifest, downloads the application archive and then the chosen database archive,
 * extracts both into the folder, deletes the archives and launches the installed program. Each
 * step starts the next from a WebClient completion handler, so manifest values stored on the
 * window carry data between the steps. The Updating flag marks a running install for the closing
 * prompt, and InstallFailed or the catch blocks restore the controls.
 */
using System; 
using System.Windows; 
using System.Windows.Controls; 
using System.Windows.Media.Animation;
using System.Net;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Drawing.Imaging;
using System.Resources;

namespace AnimeVisionInstaller
{
    /// <summary>
    /// Logica di interazione per frmMain.xaml
    /// </summary>
    public partial class frmMain : Window
    {
        /// <summary>
        /// Filled from the manifest in cmdInstall_Click and read by the completion handlers; the
        /// revision numbers only appear in the log.
        /// </summary>
        int RevisionProgram;
        string URLProgram;
        int RevisionDB;
        string URLDBFULL;
        string URLDBNoImages;
        /// <summary>
        /// Set from the start of an install until it finishes or fails; Window_Closing asks for
        /// confirmation only while it is true.
        /// </summary>
        bool Updating = false;
        public frmMain()
        {
            InitializeComponent();
        }

        private void cmdEsci_Click(object sender, RoutedEventArgs e)
        {
			Close();
        }

        /// <summary>
        /// Any accepted close shuts down the whole application, not just this window; setting
        /// Cancel keeps the install running.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Updating)
            {
                if (MessageBox.Show("You are currently installing AnimeVision, are you sure you want to stop the installation?",
                    "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Application.Current.Shutdown();
                }
                else
                {
                    e.Cancel = true;
                }
            }
            else
            {
                Application.Current.Shutdown();
            }
        }

        private void cmdBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog Dialog = new System.Windows.Forms.FolderBrowserDialog();
            Dialog.Description = "Select the folder where you want to install AnimeVision";
            if (Dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtInstallDirectory.Text = Dialog.SelectedPath;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The default target is an AnimeVision folder on the user's desktop.
            txtInstallDirectory.Text = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\AnimeVision";
            this.Title = "AnimeVision Installer " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void cmdInstall_Click(object sender, RoutedEventArgs e)
        {
            // The inner try catches every exception after folder creation, so this outer warning
            // only appears when the folder itself could not be created.
            try
            {
                if (!Directory.Exists(txtInstallDirectory.Text))
                {
                    Directory.CreateDirectory(txtInstallDirectory.Text);
                }
                try
                {
                    ControlsEffect(false);
                    Updating = true;
                    txtLog.Text = "";
                    Progresso.Value = 0;
                    cmdInstall.IsEnabled = false;
                    WebClient Client = new WebClient();
                    txtLog.Text += "Downloading the master installation file at the URL : http://updates.example/updates/UpdatesPath.txt" + Environment.NewLine;
                    // Manifest lines are read in a fixed order: program revision, program archive
                    // URL, DB revision, full DB URL, no-images DB URL. A non-numeric revision line
                    // throws and lands in the inner catch.
                    TextReader r = new System.IO.StreamReader(new System.IO.MemoryStream(Client.DownloadData("http://updates.example/updates/UpdatesPath.txt")));
                    RevisionProgram = Convert.ToInt32(r.ReadLine());
                    URLProgram = r.ReadLine();
                    RevisionDB = Convert.ToInt32(r.ReadLine());
                    URLDBFULL = r.ReadLine();
                    URLDBNoImages = r.ReadLine();
                    txtLog.Text += "Master installation file reading completed" + Environment.NewLine;
                    txtLog.Text += "Starting download of the Application files for Revision " + RevisionProgram + Environment.NewLine;
                    // The download runs in the background, so this method returns at once and the
                    // chain continues in CompletedCore.
                    Client.DownloadFileAsync(new Uri(URLProgram), txtInstallDirectory.Text + "\\Core.Zip");
                    Client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(CoreProgressChanges);
                    Client.DownloadFileCompleted += new AsyncCompletedEventHandler(CompletedCore);
                }
                catch (Exception)
                {
                    ControlsEffect(true);
                    Updating = false;
                    txtLog.Text += "An error has occured while trying to update." + Environment.NewLine;
                    Progresso.Value = 0;
                    cmdInstall.IsEnabled = true;
                }
            }
            catch
            {
                Updating = false;
                MessageBox.Show("Impossible to create/select the folder you inserted as path.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// False locks the folder and variant inputs during an install; callers toggle the Install
        /// button separately.
        /// </summary>
        void ControlsEffect(bool Effect)
        {
            txtInstallDirectory.IsEnabled = Effect;
            cmdBrowse.IsEnabled = Effect;
            rdaFull.IsEnabled = Effect;
            rdaNoImages.IsEnabled = Effect;
        }
        void InstallFailed()
        {
            Updating = false;
            Progresso.ToolTip = null;
            txtLog.Text += "An error has occured while trying to update." + Environment.NewLine;
            cmdInstall.IsEnabled = true;
            ControlsEffect(true);
        }
        /// <summary>
        /// Both downloads share this handler, so the bar restarts for the DB archive. Sizes are
        /// shown in whole kilobytes: 1536000 of 3072000 bytes gives "1500 KB / 3000 KB (1500 KB
        /// Remaining)".
        /// </summary>
        void CoreProgressChanges(object sender, DownloadProgressChangedEventArgs e)
        {
            Progresso.Minimum = 0;
            Progresso.Maximum = Convert.ToInt32(e.TotalBytesToReceive);
            Progresso.Value = Convert.ToInt32(e.BytesReceived);
            Progresso.ToolTip = e.ProgressPercentage.ToString() + "%";
            lblStatus.Text = (e.BytesReceived / 1024).ToString() + " KB / " + (e.TotalBytesToReceive / 1024).ToString() + " KB (" + ((e.TotalBytesToReceive - e.BytesReceived) / 1024).ToString() + " KB Remaining)";
        }
        /// <summary>
        /// Any error on the application download ends the install. Otherwise the second download
        /// starts into DB.Zip, using the variant the radio button selects.
        /// </summary>
        void CompletedCore(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                txtLog.Text += "Completed Download of the Application files" + Environment.NewLine;
                txtLog.Text += "Starting download of the DB files for Revision " + RevisionDB + Environment.NewLine;
                WebClient DBClient = new WebClient();
                // IsChecked is a nullable bool, so null is treated like unchecked and selects the
                // no-images archive.
                if (rdaFull.IsChecked == true)
                {
                    DBClient.DownloadFileAsync(new Uri(URLDBFULL), txtInstallDirectory.Text + "\\DB.Zip");
                }
                else
                {
                    DBClient.DownloadFileAsync(new Uri(URLDBNoImages), txtInstallDirectory.Text + "\\DB.Zip");
                }
                DBClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(CoreProgressChanges);
                DBClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DBCompleted);
            }
            else
            {
                InstallFailed();
            }
        }
        void DBCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                txtLog.Text += "Completed Download of the DB files" + Environment.NewLine;
                txtLog.Text += "Beginning installation procedures for AnimeVision." + Environment.NewLine;
                try
                {
                    if (!Directory.Exists(txtInstallDirectory.Text + "\\DB\\"))
                    {
                        Directory.CreateDirectory(txtInstallDirectory.Text + "\\DB\\");
                    }
                    // The DB archive is flattened into the DB folder, while the core archive keeps
                    // its inner folders with the first path segment dropped.
                    Generic.ZIP.Extract(txtInstallDirectory.Text + "\\DB.Zip", txtInstallDirectory.Text + "\\DB\\", false);
                    Generic.ZIP.Extract(txtInstallDirectory.Text + "\\Core.Zip", txtInstallDirectory.Text + "\\", true);
                    // The archives are deleted only after both extractions succeed; an exception
                    // in any step leaves them in place and reports failure.
                    File.Delete(txtInstallDirectory.Text + "\\DB.Zip");
                    File.Delete(txtInstallDirectory.Text + "\\Core.Zip");
                    txtLog.Text += "Installation of AnimeVision complete! (Remember that you need a functional SQL Server on your machine to use AnimeVision)" + Environment.NewLine;
                    Updating = false;
                    // If AnimeVision.exe is not at the folder root after extraction, Process.Start
                    // throws and the catch reports the install as failed.
                    Process.Start(txtInstallDirectory.Text + "\\AnimeVision.exe");
                    Application.Current.Shutdown();
                }
                catch (Exception)
                {
                    InstallFailed();
                }
            }
            else
            {
                InstallFailed();
            }
        }
    }
}
