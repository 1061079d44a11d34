using System;
using System.Drawing;
using System.Windows.Forms;
using JiwaTransactionProcessor.Config;
using JiwaTransactionProcessor.Service;

namespace JiwaTransactionProcessor
{
    /// <summary>
    /// The main window. On load it logs on to Jiwa with AppSettings and opens the SOAP service,
    /// showing its address or the error that stopped it. Closing the window stops the service and
    /// logs off.
    /// </summary>
    public class FormMain : Form
    {
        private JiwaTP jiwa;
        private ServiceManager service;
        private readonly UserSettings userSettings = new UserSettings();
        private readonly Label status = new Label();

        public FormMain()
        {
            Text = AppInfo.Product + " " + AppInfo.Version;
            ClientSize = new Size(560, 140);
            status.Dock = DockStyle.Fill;
            Controls.Add(status);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The saved position is "x,y"; anything else leaves the default position.
            var position = userSettings.WindowPosition.Split(',');
            int x, y;
            if (position.Length == 2 && int.TryParse(position[0], out x) && int.TryParse(position[1], out y))
                Location = new Point(x, y);
            if (userSettings.HideOnStartup)
                WindowState = FormWindowState.Minimized;

            var settings = new AppSettings();
            jiwa = new JiwaTP
            {
                Server = settings.Server,
                Database = settings.Database,
                UserName = settings.UserName,
                Password = settings.Password
            };
            service = new ServiceManager(jiwa.ProcessRequest);
            try
            {
                jiwa.Start();
                service.Start();
                status.Text = "Service running at " + service.URI;
            }
            catch (Exception err)
            {
                status.Text = err.Message;
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            service.Stop();
            jiwa.Stop();
            if (WindowState == FormWindowState.Normal)
                userSettings.WindowPosition = Location.X + "," + Location.Y;
            userSettings.Save();
            base.OnFormClosed(e);
        }
    }
}
