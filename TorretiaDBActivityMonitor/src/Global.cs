using System;
using System.Windows.Forms;

namespace Torretia.DB_ActivityMonitor
{
	/// <summary>
	/// Start of the application and the error handling shared by its forms.
	/// </summary>
	public class Global
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new MainForm());
		}

		/// <summary>
		/// Shows the error to the user. The business and data layers wrap the original
		/// exception, so the messages of the inner exceptions are shown too.
		/// </summary>
		public static void HandleException(System.Exception ex)
		{
			string message = string.Empty;
			for (System.Exception e = ex; e != null; e = e.InnerException)
				message += e.Message + Environment.NewLine;
			MessageBox.Show(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
