using System.IO;
using System.Windows.Forms;

namespace TalmeDor
{
	/// <summary>
	/// Runs the main window of the one running TalmeDor. A lock on a file in the temp folder marks
	/// the running one, since a named Mutex does not hold across processes under Mono.
	/// </summary>
	public static class SingleApplication
	{
		public static void Run(Form mainForm)
		{
			using (var lockFile = new FileStream(Path.Combine(Path.GetTempPath(), "TalmeDor.lock"),
				FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
			{
				try
				{
					lockFile.Lock(0, 1);
				}
				catch (IOException)
				{
					// Another TalmeDor runs: this start shows no window and ends.
					return;
				}
				try
				{
					Application.Run(mainForm);
				}
				finally
				{
					lockFile.Unlock(0, 1);
				}
			}
		}
	}
}
