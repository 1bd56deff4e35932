using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia
{
	public class ScriptThreadParser
	{
		public ScriptThreadParser ()
		{
		}
		
		public List<ScriptCommandData> Parse(ScriptManager scriptManager, string script, string threadName, List<String> groups)
		{
			List<ScriptCommandData> scriptCommands = new List<ScriptCommandData>();

			
			// Splitting on '\r' and '\n' separately leaves an empty entry between each CRLF pair;
			// the length check below skips it.
			string[] lines = script.Split(new char[] {'\r', '\n'});
			
			foreach(string line in lines)
			{
				// Trailing ';' and ')' are trimmed so that "Wait(3);" becomes "Wait(3", which then
				// splits into "Wait" and "3".
				char[] trimChars = new char[]{' ', ';', ')', '\t'};
				string buffer = line.Trim(trimChars);
				
				if(buffer.StartsWith("//"))
				{
					continue;
				}
				
				if(buffer.Length > 0)
				{
					
					char[] commandSplitter = new char[2] {'(', ','};
					// Commas are split on even inside quotes, because quotes are only trimmed from
					// the ends of each piece.
					string[] commands = buffer.Split(commandSplitter);
					
					ScriptArguments scriptCommandArguments = null;
					string commandName = String.Empty;
					
					if(commands.Length > 0)
					{
						char[] trimChars2 = new char[2]{' ', '"'};
						commandName = commands[0].Trim(trimChars2);
						List<object> arguments = new List<object>();
						
						// Intentionally start at 1 since we have the command as 0
						for(int i = 1; i < commands.Length; i++)
						{
							// Arguments stay strings; each component converts its own with
							// Convert.ToXxx.
							arguments.Add(commands[i].Trim(trimChars2));			
						}

						/// Put it in the List
						scriptCommands.Add( new ScriptCommandData(commandName, arguments));
						
					}
					// We had a command with no args
					else
					{
						scriptCommands.Add( new ScriptCommandData(commandName, null));
					}
					

				}
			}
			
			
			return scriptCommands;
		}
	}

	public class ScriptCommandData 
	{
		/// <summary>
		/// The name of the Command, intended to go with the ScriptComponentFactory create method
		/// </summary>
		public string Name;
		
		/// <summary>
		/// The arguments for the command in the correct order.
		/// </summary>
		public List<object> Arguments;
		
		
		public ScriptCommandData(string name, List<object> arguments)
		{
			Name = name;
			Arguments =  arguments;
		}
	}
}
