/*
 * Runs a small command console. Commands are public methods registered by name, and output
 * accumulates into one text stream. IssueCommand echoes the command, looks up the method by its
 * first word and converts the remaining words to the method's parameter types. It checks parse
 * failures first and the argument count second, then invokes the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Text;
using System.Windows.Threading;
using DraviDor.Model;

namespace DraviDor.DebugConsole
{
	public class DebugConsoleModel
	{
		private StringBuilder outputText = new StringBuilder();
		private BehaviorSubject<string> outputStream = new BehaviorSubject<string>("");
		/// <summary>
		/// Entries are keyed by method name only, so registering a second method with the same name
		/// replaces the first.
		/// </summary>
		private Dictionary<string, Tuple<object, MethodInfo>> functions = new Dictionary<string, Tuple<object, MethodInfo>>();
		
		
		private void WriteLine(string text)
		{
			WriteLineNoIndent("  " + text);
		}

		private void WriteLineNoIndent(string text)
		{
			outputText.AppendLine(text);
			// Each line pushes the whole accumulated text, not just the new line.
			outputStream.OnNext(outputText.ToString());
		}
		
		public void RegisterMethod(object obj, MethodInfo method)
		{
			functions[method.Name] = new Tuple<object, MethodInfo>(obj, method);
		}

		public IObservable<string> OutputText()
		{
			return outputStream;
		}

		private IEnumerable<Tuple<int, T>> Number<T>(IEnumerable<T> source)
		{
			int index = 1;
			foreach (T item in source)
			{
				yield return new Tuple<int, T>(index, item);
				index++;
			}
		}

		public void IssueCommand(string command)
		{
			WriteLineNoIndent(command);
			
			// Split on single spaces with empty pieces dropped, so "perfc  on" gives ["perfc",
			// "on"].
			IEnumerable<string> parts = command.Split(' ').Where(x => x.Trim().Length > 0);
			if (parts.Count() == 0 || ! functions.ContainsKey(parts.First()))
			{
				WriteLine("Command not recognized");
				return;
			}
			Tuple<object, MethodInfo> func = functions[parts.First()];

			// Numbering is 1-based. Extra arguments beyond the parameter count stay as raw
			// strings, so they reach the count check rather than failing to parse. The query is
			// lazy and runs again for each Any, First and Count below.
			IEnumerable<Tuple<int, object>> parsedArgs = Number(parts.Skip(1)).Select(arg =>
			{
				if (arg.Item1 > func.Item2.GetParameters().Length)
				{
					return new Tuple<int, object>(arg.Item1, arg.Item2);
				}
				Type targetType = func.Item2.GetParameters()[arg.Item1 - 1].ParameterType;
				return new Tuple<int, object>(arg.Item1, Parse(arg.Item2, targetType));
			});
			if (parsedArgs.Any(x => x.Item2 == null))
			{
				int argNum = parsedArgs.First(x => x.Item2 == null).Item1;
				WriteLine("Error parsing argument " + argNum);
				return;
			}
			if (parsedArgs.Count() != func.Item2.GetParameters().Length)
			{
				WriteLine("Function expects " + func.Item2.GetParameters().Length + " arguments");
				return;
			}
			func.Item2.Invoke(func.Item1, parsedArgs.Select(x => x.Item2).ToArray());
		}

		/// <summary>
		/// Only enum parameters can be parsed. For any other type this returns null, which
		/// IssueCommand reports as a parse error.
		/// </summary>
		private object Parse(string value, Type type)
		{
			if (type.IsEnum)
			{
				try
				{
					return Enum.Parse(type, value);
				}
				catch (Exception e) {
					return null;
				}
			}
			else
			{
				return null;
			}
		}
	}
}
