/*
 * Receives a value through Android's IValueCallback, keeps its string form in val and writes it to
 * the console.
 */
using System;
using Android.Webkit;
using Java.Lang;

namespace MobiHybrid.Droid
{
	public class JavascriptResult : Java.Lang.Object, IValueCallback
	{
		public string val = "";

		public void OnReceiveValue(Java.Lang.Object value)
		{
			val = value.ToString();
			Console.WriteLine("2>>>>>>>>>>>>>>> " + val);
		}


	}
}
