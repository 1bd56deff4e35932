using UnityEngine;
using TorviVia;
using System.Collections.Generic;

/// <summary>
/// We can create temporary threads to reference in different functions. Since it uses
/// the loader to convert from a 2d array of strings to the ScriptContstants, we should
/// only use these when we are sure the syntax of the thread won't change
/// </summary>
public class ScriptThreadData
{
    public string Name;
    public List<string> Groups;
    public List<ScriptCommandData> CommandData;

    public ScriptThreadData(string name, List<string> groups, List<ScriptCommandData> commandData)
    {
        Name = name;
        Groups = groups;
        CommandData = commandData;
    }
}
