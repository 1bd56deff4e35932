using System;
using System.IO;
using Xunit;
namespace Game.Tests
{
    public class J6d2Diag
    {
        class In : TextReader
        {
            StringReader r = new StringReader(File.ReadAllText("/tmp/j6d2/a.txt"));
            public override string ReadLine()
            {
                string l = r.ReadLine();
                if (l == "quit")
                {
                    var cm = UnityEngine.Object.FindObjectOfType<TorviVia.UiContentManager>();
                    string s = "cm=" + (cm != null) + "\n";
                    if (cm != null)
                        foreach (TorviVia.UiContentManager.UiContentId id in Enum.GetValues(typeof(TorviVia.UiContentManager.UiContentId)))
                        { var g = cm.GetUiContent(id); if (g != null && g.activeSelf) s += id + "\n"; }
                    var oh = UnityEngine.Object.FindObjectOfType<UIObjectiveHud>();
                    if (oh != null) s += "objlist " + oh.ObjectiveList.gameObject.activeSelf + "\n";
                    File.WriteAllText("/tmp/j6d2/diag.txt", s);
                }
                return l;
            }
        }
        [Fact]
        public void Diag()
        {
            Console.SetIn(new In());
            var o = new StringWriter();
            Host.Program.Run(new[] { "--data", Directory.CreateTempSubdirectory("job").FullName }, o);
            File.WriteAllText("/tmp/j6d2/diag.out", o.ToString());
        }
    }
}
