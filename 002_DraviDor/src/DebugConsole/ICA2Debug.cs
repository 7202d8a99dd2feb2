/*
 * Registers three of its own public methods as debug console commands. "gc" forces a garbage
 * collection, "perfc on" or "perfc off" toggles the media performance counter, and "crash" throws
 * an exception.
 */
using System;
using System.Reactive.Subjects;

using DraviDor.Model;

namespace DraviDor.DebugConsole
{
	public class ICA2Debug
	{
		private AppCommands commands;
		private AppQueries queries;
		private ApplicationModel appModel;

		public ICA2Debug(DebugConsoleModel model, AppCommands commands, AppQueries queries, ApplicationModel appModel)
		{
			this.appModel = appModel;
			this.commands = commands;
			this.queries = queries;

			Register(model, "gc");
			Register(model, "perfc");
			Register(model, "crash");
		}

		private void Register(DebugConsoleModel model, string method)
		{
			// The reflection lookup finds only public methods, so each registered name must match
			// a public method of this class exactly.
			model.RegisterMethod(this, GetType().GetMethod(method));
		}

		public void perfc(OnOff newvalue)
		{
			// Only OnOff.on shows the counter; every other value hides it.
			if (newvalue == OnOff.on)
			{
				appModel.MediaRendering.ShowPerfCounter();
			}
			else
			{
				appModel.MediaRendering.HidePerfCounter();
			}
		}

		public void gc()
		{
			GC.Collect();
		}

		public void crash()
		{
			throw new ApplicationException("TEST EXCEPTION THROWN FROM DEBUG CONSOLE");
		}
	}
}
