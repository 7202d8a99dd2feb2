/*
 * Opens the manual path through explorer.exe in the Windows folder. If the launch fails with a
 * Win32Exception, the exception is swallowed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using DraviDor.Model;

namespace DraviDor.Controllers
{
	public static class SkuSpecificActions
	{
		public static void ShowManual()
		{
			string manualPath = ApplicationConstants.SkuSettings.ManualPath;
			try
			{
				Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe"), manualPath);
			}
			catch (Win32Exception e)
			{
			}
		}
	}
}
