/*
 * Provides extension methods for exceptions and list rows. ECPrintException sends any exception
 * other than HttpRequestException to Insights, and its Context overload then lets a BaseActivity
 * show the dialog for the recorded error type. Exceptions raised while reporting are swallowed.
 * The remaining methods format error text, colour alternating list rows, and read or write an
 * errors.txt file under external storage.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Android.OS;
using Android.Widget;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Graphics.Drawables;
using System.Net.Http;
using System.IO;

namespace System
{
	public static class ECExceptionManager
	{
		public static void ECPrintException(this Exception ex, string text = null)
		{
			var exceptType = ex.GetType ();
			// HttpRequestException is matched by exact type, so subclasses of it are still
			// reported.
			var isHttpRequestException = exceptType == typeof(HttpRequestException);
			try
			{
				if (!isHttpRequestException)
				{
					ReportToXamarin (ex, text);
				}
			}
			catch (Exception)
			{
			}
		}

		private static string ErrorToStringFormated(Exception ex, string date)
		{
			// fNeedFileInfo fills in file, line and column only where debug symbols exist;
			// otherwise they come back null or 0. FirstOrDefault takes the top frame, where the
			// exception was thrown.
			var stackTrace = new StackTrace (ex, fNeedFileInfo: true);
			var errors = (from frame in stackTrace.GetFrames ()
			              select new
			              {
				FileName = frame.GetFileName (),
				LineNumber = frame.GetFileLineNumber (),
				ColumnNumber = frame.GetFileColumnNumber (),
				Method = frame.GetMethod (),
				Class = frame.GetMethod ().DeclaringType
			}).FirstOrDefault ();

			if (errors == null)
			{
				throw ex;
			}

			var exception = ex.GetType ().Name;
			var message = ex.Message;
			var cls = errors.Class;
			var method = errors.Method;
			var noLine = errors.LineNumber;
			var noColumn = errors.ColumnNumber;
			var all = ex.ToString ();

			string textError = string.Empty;
			textError += " \n";
			textError += string.Format ("---------- Start Error: {0} ----------", date)+"\n";
			textError += string.Format (" Exception: {0}", exception)+"\n";
			textError += string.Format ("   Message: {0}", message)+"\n";
			textError += string.Format ("     CLass: {0}", cls)+"\n";
			textError += string.Format ("    Method: {0}", method)+"\n";
			textError += string.Format ("      Line: {0}", noLine)+"\n";
			textError += string.Format ("    Column: {0}", noColumn)+"\n";
			textError += string.Format ("       All: {0}", all)+"\n";
			textError += string.Format ("---------- End   Error: {0} ----------", date)+"\n";
			textError += " \n";

			return textError;
		}

		private static string ErrorToStringSimple(Exception ex)
		{
			var exceptType = ex.GetType ();
			var isHttpRequestException = exceptType == typeof(HttpRequestException);
			// hh with tt gives a 12-hour clock, and the stamp carries no year.
			var date = DateTime.Now.ToString ("MM/dd hh:mm:ss tt");
			var exception = exceptType.Name;
			var message = ex.Message;
			var all = ex.ToString ();

			// HttpRequestException is labelled a server error, anything else a mobile one.
			var device = isHttpRequestException ? "Server" : "Mobile";

			string textError = string.Empty;
			textError += " \n";
			textError += string.Format ("---------- Start Error: {0} ----------", date)+"\n";
			textError += string.Format ("   Device: {0}", device)+"\n";
			textError += string.Format ("     Type: {0}", exception)+"\n";
			textError += string.Format ("  Message: {0}", message)+"\n";
			textError += string.Format ("Exception: {0}", all)+"\n";
			textError += string.Format ("---------- End   Error: {0} ----------", date)+"\n";
			textError += " \n";

			return textError;
		}

		private static void ReportToXamarin(Exception ex, string text)
		{
			string message = string.Empty;
			if (!string.IsNullOrEmpty (text))
			{
				message = text;
			}
			// Sent with Warning severity; the optional text, or an empty string, goes under the
			// key "Object".
			Xamarin.Insights.Report (ex, "Object", message, Xamarin.Insights.Severity.Warning);
		}

		private static void showAlertAndroid(Context context, string message)
		{
		}

		/// <summary>
		/// Reports like the context-free overload, then shows on the context's activity the message
		/// of the error a failed request recorded (session expired, no connection).
		/// </summary>
		public static void ECPrintException(this Exception ex, Context context, string text = null)
		{
			// The dialog follows whatever PelriTra.Utilities.ErrorOcurred holds at that moment,
			// not a type derived from ex; a context that is not a BaseActivity gets the report
			// only.
			ECPrintException (ex, text);
			(context as DaltaRex.BaseActivity)?.ShowMessageByErrorType (PelriTra.Utilities.ErrorOcurred);
		}

		// --------------------------------- background color row+checked --------------------------------- 
		public static void ECSetBackgroundColor(this View convertView, int position)
		{
			if (convertView != null)
			{
				// Even positions get the Rgb(227, 242, 253) tint and odd ones white; both branches
				// set a colour, so a recycled row never keeps the other stripe.
				convertView.SetBackgroundColor ((position % 2 == 0) ? Android.Graphics.Color.Rgb (227, 242, 253): Android.Graphics.Color.White);
			}
		}

		public static void ECSetBackgroundColorClick(this AdapterView.ItemClickEventArgs e)
		{
			if (e != null)
			{
				// The clicked row keeps this colour until its background is set again.
				e.View.SetBackgroundColor (Android.Graphics.Color.Rgb (250, 250, 250));
			}
		}

		// ********************************** write or read file ********************************** 
		private static void WriteToFile(string textError)
		{
			string path = Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.Path + "/ec_errors", "errors.txt");
			// WriteAllText replaces the file's contents rather than appending, and needs the
			// ec_errors folder to exist already.
			File.WriteAllText(path, textError);
		}

		private static string ReadFromFile()
		{
			// Any read failure, such as a missing file, yields an empty string.
			var text = "";
			try
			{
				string path = Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.Path + "/ec_errors", "errors.txt");
				text = File.ReadAllText(path);
				return text;
			} catch {
				return text;
			}
		}
	}
}
