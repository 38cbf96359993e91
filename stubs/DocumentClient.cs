// Stand-in for the document management client that loads the add-in, which this machine lacks.
// Usage: DocumentClient.exe LIBRARY DST COMMAND. It starts the add-in as the client does: Init
// at start, the menu sink when a user opens the menu and picks COMMAND, Terminate at shut-down.
using System;

using Hummingbird.DM.Extensions.Interop.DOCSObjects;

namespace stubs
{
    public class DocumentClient : IApplication
    {
        private class Library : ILibrary
        {
            public string Name { get; set; }
        }

        public DocumentClient(string sLibrary, string sDST)
        {
            PrimaryLibrary = new Library { Name = sLibrary };
            DST = sDST;
        }

        public ILibrary PrimaryLibrary { get; private set; }

        public string DST { get; private set; }

        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: DocumentClient.exe LIBRARY DST COMMAND");
                return 1;
            }

            SqlObject.Register();

            DocumentClient app = new DocumentClient(args[0], args[1]);
            object addIn = Activator.CreateInstance(Type.GetType("ixnoren.solvofen"));

            ((IOMEventHandler)addIn).Init(app);

            IOMDocumentMenuSink menuSink = (IOMDocumentMenuSink)addIn;
            menuSink.GetMenuItems(null, null);
            menuSink.SelectionChanged(null, null);
            Console.WriteLine("ExecuteMenuItem answered " + menuSink.ExecuteMenuItem(null, args[2]));

            ((IOMEventHandler)addIn).Terminate(app);
            return 0;
        }
    }
}
