// Stand-in for Visual Studio: creates MiviTraPackage, sites it with a DTE stand-in as the SDTE
// service, and runs the menu item whose ButtonText in Menus.vsct is given on the command line.
// Usage: VsHost.exe "<button text>" [--select FILE | --project NAME]... [--text TEXT]
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml.Linq;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;
using ValsaZo.MiviTra;

namespace VsHost
{
    public static class Program
    {
        private static readonly XNamespace Vsct = "http://schemas.microsoft.com/VisualStudio/2005-10-18/CommandTable";

        [STAThread]
        public static int Main(string[] args)
        {
            List<string> selected = new List<string>();
            string text = null;
            for(int i = 1; i < args.Length - 1; i++)
            {
                if(args[i] == "--select")
                    selected.Add(args[++i]);
                else if(args[i] == "--project")
                {
                    // A project node is a selected item with no project item, so without a file.
                    i++;
                    selected.Add(null);
                }
                else if(args[i] == "--text")
                    text = args[++i];
            }

            string table = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Menus.vsct");
            CommandID command = args.Length > 0 ? FindCommand(XDocument.Load(table), args[0]) : null;
            if(command == null)
            {
                Console.Error.WriteLine("No menu item has the text \"" + (args.Length > 0 ? args[0] : "") + "\"");
                return 1;
            }

            MiviTraPackage package = new MiviTraPackage();
            package.SetSite(new Site(MakeDte(selected, text)));
            ((IMenuCommandService)package.GetService(typeof(IMenuCommandService))).GlobalInvoke(command);
            return 0;
        }

        // Turns the button with that text into its command: the values of its GuidSymbol and IDSymbol.
        private static CommandID FindCommand(XDocument table, string buttonText)
        {
            XElement button = table.Descendants(Vsct + "Button").FirstOrDefault(b => (string)b.Descendants(Vsct + "ButtonText").First() == buttonText);
            if(button == null)
                return null;
            XElement guid = table.Descendants(Vsct + "GuidSymbol").First(g => (string)g.Attribute("name") == (string)button.Attribute("guid"));
            XElement id = guid.Elements(Vsct + "IDSymbol").First(s => (string)s.Attribute("name") == (string)button.Attribute("id"));
            return new CommandID(new Guid((string)guid.Attribute("value")), Convert.ToInt32((string)id.Attribute("value"), 16));
        }

        // The selection in Solution Explorer is the selected files and project nodes, in order; the
        // active document is a text document whose selected text is the given text, and there is
        // none without it.
        private static DTE2 MakeDte(List<string> selected, string text)
        {
            return StandIn.Make<DTE2>(dte => dte.MethodName == "get_SelectedItems"
                ? (object)StandIn.Make<SelectedItems>(items => items.MethodName == "get_Count"
                    ? (object)selected.Count
                    : StandIn.Make<SelectedItem>(item => selected[(int)items.InArgs[0] - 1] == null
                        ? null
                        : StandIn.Make<ProjectItem>(fileNames => selected[(int)items.InArgs[0] - 1])))
                : text == null
                    ? null
                    : StandIn.Make<Document>(document => StandIn.Make<TextDocument>(textDocument => StandIn.Make<TextSelection>(selection => text))));
        }
    }

    // The host's services: only the DTE object (SDTE) is asked for.
    internal class Site : IServiceProvider
    {
        private readonly DTE2 _dte;

        public Site(DTE2 dte)
        {
            _dte = dte;
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(SDTE) ? _dte : null;
        }
    }

    // An EnvDTE object of which the package calls only one or two members: every call is answered
    // by the given function.
    internal class StandIn : RealProxy
    {
        private readonly Func<IMethodCallMessage, object> _answer;

        private StandIn(Type type, Func<IMethodCallMessage, object> answer) : base(type)
        {
            _answer = answer;
        }

        public static T Make<T>(Func<IMethodCallMessage, object> answer)
        {
            return (T)new StandIn(typeof(T), answer).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage message)
        {
            IMethodCallMessage call = (IMethodCallMessage)message;
            return new ReturnMessage(_answer(call), null, 0, call.LogicalCallContext, call);
        }
    }
}
