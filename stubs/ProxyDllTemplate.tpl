// Stand-in for the host CAD program's own ProxyDllTemplate.tpl, which is kept beside its executable
// and can't be had: it compiles into the proxy class that the subassembly loads, and each method only
// writes a line that names the class, the method, the XAML file and the version. No drawing is done.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        public void Draw() { Write("Draw"); }
        public void GetLogicalNames() { Write("GetLogicalNames"); }
        public void GetInputParameters() { Write("GetInputParameters"); }
        public void GetOutputParameters() { Write("GetOutputParameters"); }

        private static void Write(string method)
        {
            Console.WriteLine("%SubassemblyClassName_Proxy%." + method + " xaml=%XamlFileName_Proxy% version=%Version_Proxy%");
        }
    }
}
