using System;
using PelriTra;

namespace DaltaRex
{
	/// <summary>
	/// Gets the exceptions the web client catches without rethrowing: they set the error flags, as
	/// a rethrown one does, and are reported like every other exception.
	/// </summary>
	public class ECExceptionListener : IExceptionListener
	{
		public void ExceptionRecived (Exception exception)
		{
			Utilities.WorkWithResponseException (exception);
			exception.ECPrintException ();
		}
	}
}
