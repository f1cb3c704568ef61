/*
 * Runs the main form through TalmeDor.SingleApplication and collects errors in a queue shared with
 * that form. On an unhandled exception it records the error and shows a message box. In every exit
 * path the finally block quits Word without saving if a Word instance was set. Then, if any errors
 * were queued, it builds a text report and tries to mail it over SMTP, using settings from the
 * application configuration.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows.Forms;
using System.Reflection;
using System.Net.Mail;
using System.Net;
using Word = Microsoft.Office.Interop.Word;

namespace TalmeDor
{
    static class Program
    {
        /// <summary>
        /// A fő belépési pont.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Starts null and is passed by ref to MainForm, which may assign the Word instance;
            // the finally block quits Word only when this is set.
            Word.ApplicationClass wordApp = null;
            // Shared with MainForm so errors it records end up in the report built in the finally
            // block.
            Queue<ErrorMessage> errorMessages = new Queue<ErrorMessage>();
            // Declared outside the try so the report can read LastKnownUser and WordVersion after
            // a crash; stays null if the constructor throws.
            MainForm mainForm= null;
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);                
                mainForm = new MainForm(ref wordApp, errorMessages);                
                TalmeDor.SingleApplication.Run(mainForm);
            }
            catch(Exception ex)
            {
                errorMessages.Enqueue(new ErrorMessage(ex, "Program: legutolsó exception.", string.Empty));
                MessageBox.Show("A program összeomlott:" + Environment.NewLine + ex.Message, 
                                         "TalmeDor", 
                                         MessageBoxButtons.OK, 
                                         MessageBoxIcon.Asterisk);
            }
            finally
            {
                if (wordApp != null)
                {
                    object missing = System.Reflection.Missing.Value;
                    // Passed as SaveChanges so Word closes without saving open documents; missing
                    // fills the optional parameters.
                    object save = false;
                    wordApp.Quit(ref save, ref missing, ref missing);
                }
                if (errorMessages.Count != 0)
                {
                    //Beküldjük a hibákat, ha sikerül
                    string s = string.Empty;
                    // Swallows any failure while building or sending the report so the program
                    // still exits quietly.
                    try
                    {
                      if (mainForm != null)
                      {
                        s += mainForm.LastKnownUser + Environment.NewLine;
                      }
                      
                      s += DateTime.Now + " " + Environment.OSVersion.Platform + " " + Environment.OSVersion.ServicePack + Environment.NewLine;
                      if (mainForm != null)
                      {
                        s += "Word version: " + mainForm.WordVersion + Environment.NewLine;  
                      }
                      
                      Version myVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                      s += "TalmeDor - " + myVersion.Major + "." + myVersion.Minor + "." + myVersion.Build + Environment.NewLine;
                      s += Environment.NewLine;

                      // Each entry adds a header line, its text, the message of every exception
                      // down the InnerException chain (outermost first), and a blank line.
                      foreach (ErrorMessage er in errorMessages)
                      {
                          s += er.TimeStamp + " " + er.UserName + Environment.NewLine;
                          s += er.AdditionalText + Environment.NewLine;
                          Exception exception = er.MyException;
                          while (exception != null)
                          {
                              s += exception.Message + Environment.NewLine;
                              exception = exception.InnerException;
                          }
                          s += Environment.NewLine + Environment.NewLine;  
                      }  

                      // int.Parse throws if SmtpPort is missing or not a number; the empty catch
                      // below absorbs that.
                      SmtpClient client = new SmtpClient(ConfigurationManager.AppSettings["SmtpHost"], int.Parse(ConfigurationManager.AppSettings["SmtpPort"]));
                      client.UseDefaultCredentials = false;
                      client.Credentials = new NetworkCredential("bugreport@mail.example", ConfigurationManager.AppSettings["SmtpPassword"]);
                      client.EnableSsl = true;
                      client.Send("bugreport@mail.example",
                                  "developer@mail.example",
                                  "TalmeDor - error list",
                                  s);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }//Program

    /// <summary>
    /// TimeStamp is taken when the entry is created, not when the report is sent.
    /// </summary>
    public class ErrorMessage
    {
        public Exception MyException { get; private set; }
        public string AdditionalText { get; private set; }
        public DateTime TimeStamp { get; private set; }
        public string UserName { get; private set; }

        public ErrorMessage(Exception myException, string additionalText, string userName)
        {
            this.MyException = myException;
            this.AdditionalText = additionalText;
            this.UserName = userName;
            this.TimeStamp = DateTime.Now;
        }
    }//ErrorMessage
}
