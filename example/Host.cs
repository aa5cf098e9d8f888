// Stand-in for the host CAD program: loads the subassembly class by its name and calls each method
// named on the command line, in order.
using System;
using System.Reflection;

class Host
{
    static void Main(string[] methods)
    {
        Type type = Assembly.Load("Kabeltrog_Ausfuehrungsart_2_V2020").GetType("Subassembly.Kabeltrog_Ausfuehrungsart_2_V2020", true);
        object subassembly = Activator.CreateInstance(type, true);
        foreach (string method in methods)
        {
            type.GetMethod(method).Invoke(subassembly, null);
        }
    }
}
