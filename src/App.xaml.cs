using System;
using System.Xaml;
using System.Windows;
using System.Windows.Controls;

namespace SNMPTester {
    public partial class App : Application {
		/// <summary>
		/// Wired to Startup in App.xaml; no StartupUri is set, so this handler is what opens the
		/// main window.
		/// </summary>
		private void Application_Startup(object sender, StartupEventArgs e) {
			MainWindow window = new MainWindow();

			// Any exception while showing or filling the window is shown to the user, and the
			// application then shuts down.
			try
			{
				// Only exactly one argument fills the target field; zero or several arguments just
				// show the window.
				if (e.Args.Length == 1) {
					String ip = e.Args[0];
					window.Show();
					window.tbIP.Text = ip;
				} else {
					window.Show();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
				Shutdown();
			}

		}
    }
}
