using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.CSharp;

namespace Subassembly
{  
    internal class Kabeltrog_Ausfuehrungsart_2_V2020
    {      
        private static object _subassemblyProxy = null;
        private static MethodInfo _DrawMethod = null;
        private static MethodInfo _GetLogicalNamesMethod = null;
        private static MethodInfo _GetInputParametersMethod = null;
        private static MethodInfo _GetOutputParametersMethod = null;

        //static constructor, will run Initializer for the first time so that we can gurantee initialize will be run before any public methods of the class
        static Kabeltrog_Ausfuehrungsart_2_V2020()
        {
            //Try to find proxy dll file. If it is missing or older than the template, generate it; then load it using reflection technique.
            string assemblyExecutionFolder= Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The proxy DLL sits beside this assembly, but the template is looked up beside the
            // host executable. The two folders can differ.
            string proxyDLLFile = Path.Combine(assemblyExecutionFolder, "df61339591124e68853b5fe463c80bea" + "_Proxy.dll");
            string exeFileFolder =Path.GetDirectoryName(Application.ExecutablePath);
            string templateFile = Path.Combine(exeFileFolder, "ProxyDllTemplate.tpl");
            bool needCompile = false;
            
            //Check whether we need to compile the proxy class
            if(!File.Exists(proxyDLLFile))
            {
                needCompile = true;
            }
            else if(File.Exists(templateFile))
            {
                // Rebuilds when the DLL's last write time is earlier than the template's. Copying
                // or touching the template is therefore enough to force a rebuild on the next type
                // load.
                if(File.GetLastWriteTime(proxyDLLFile) < File.GetLastWriteTime(templateFile))
                {
                    needCompile = true;
                }
            }

            if(needCompile)
            {
                //compile the file into assembly based codes
                string sourceCodes = File.ReadAllText(templateFile);
                // These placeholder names must match the tokens in ProxyDllTemplate.tpl exactly.
                // Any token left unreplaced stays in the source and is compiled as written.
                sourceCodes = sourceCodes.Replace("%SubassemblyClassName_Proxy%", "Kabeltrog_Ausfuehrungsart_2_V2020");
                sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "df61339591124e68853b5fe463c80bea");
                sourceCodes = sourceCodes.Replace("%Version_Proxy%", "13.0.613.0");
                string[] assembliesReferenced = {"System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll"};
                
                //just to be on the safe side, remove the dll file if it exists currently; compiler should be able to replace this dll file
                //but, we do it ourselfs here
                if(File.Exists(proxyDLLFile))
                {
                    // The file is deleted before compiling. If compilation then fails, no DLL is
                    // left behind, so the next process start tries to compile again.
                    File.Delete(proxyDLLFile);
                }
                //compile the dll file
                CompileCodes(sourceCodes, assembliesReferenced, proxyDLLFile);                
            }
            //Now we have a compiled proxy class in this assembly; try to initialize.
            InitializeMethods(proxyDLLFile); 
        }
        
        //This function loads the proxy dll file, looks up the methods of the proxy class and creates an instance of it.
        //Parameter: dllFile --- path of the proxy dll file.
        private static void InitializeMethods(string dllFile)
        {
            //load the dll file
            try
            {
                // Any failure from here on, including a missing type or a failed constructor, is
                // thrown on as an ApplicationException, so the type fails to initialize with its cause.
                Assembly a = Assembly.LoadFrom(dllFile);
                //obtain the type information
                Type type = a.GetType("Autodesk.SubassemblyComposer.CivilRuntime." + "Kabeltrog_Ausfuehrungsart_2_V2020", throwOnError: true);
                
                //3). Methods in the class 
                _DrawMethod = type.GetMethod("Draw");
                // GetMethod returns null when no public method has this name. Calling the matching
                // public method below would then throw a NullReferenceException.
                _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = type.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");
                
                //4). create an active instance for future execution, as we need to access some injected graphical user interface
                _subassemblyProxy = Activator.CreateInstance(type);
            }
            catch(Exception e)
            {
                throw new System.ApplicationException("Failed to load proxy assembly " + dllFile + "!", e);
            }
        }
        
        //compile the codes by specifying extra assemblies and output path
        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            //parameters passing to compiler
            CompilerParameters parameters = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            // The third constructor argument already sets includeDebugInformation. This line makes
            // sure a DLL is produced rather than an EXE.
            parameters.GenerateExecutable = false;
            //Start compiling the string codes to dynamic assemblies
            using(CSharpCodeProvider codeProvider = new CSharpCodeProvider())
            {
                CompilerResults result = codeProvider.CompileAssemblyFromSource(parameters, sourceCodes);
                
                //If the compile process failed, we will just simply throw an exception for the calling function to catch.
                if(result.Errors.HasErrors)
                {                   
                    // This exception escapes the static constructor, which is not caught by
                    // InitializeMethods. The runtime then marks the type as failed to initialize,
                    // and later uses of the type throw TypeInitializationException.
                    throw new System.ApplicationException("Failed to compile assembly from source!" + result.Errors.ToString());
                }               
            }
        }
        
        
        // method definitions to be dispatched to corresponding methods in the class "Kabeltrog_Ausfuehrungsart_2_V2020"       
        public void Draw()
        {
            //invoke the actual method
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        /// <summary>
        /// Each of these forwarders passes no arguments and discards the return value. The target
        /// methods must therefore take no parameters.
        /// </summary>
        public void GetLogicalNames()
        {
            //invoke the actual method
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetOutputParameters()
        {
            //invoke the actual method
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetInputParameters()
        {
            //invoke the actual method
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
    }    
}
