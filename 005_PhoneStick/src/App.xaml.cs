/*
 * Application subclass that keeps a Locale value with change notification and handles startup: it
 * runs the base startup, passes the command-line arguments to CommandLineArgsProcessor, then calls
 * ConnectToLifetimeService. When DemoHelper.ShellActivation reports being inside an operation
 * workspace, that method subscribes a handler that shuts the application down once the
 * workspace-acquired event fires. A static helper copies matching entries of the assembly's
 * compiled ".g" resources into files on disk.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows;
using System.IO.IsolatedStorage;
using PhoneStick.Windows;
using Common.Core.Logging;
using Common.Licensing;
using Common.Core;
using Common.UI.Controls;

namespace PhoneStick
{
    public sealed partial class App : Application, INotifyPropertyChanged
    {
        public App()
        {

        }

        #region Locale
        /// <summary>
        /// Backing field for Locale; it is only raised as a change through the setter below.
        /// </summary>
        private LocaleId _locale;
        public LocaleId Locale
        {
            get { return _locale; }
            set
            {
                // Returning early on an equal value means listeners are notified only on a real
                // change, and the event name matches the property name so bindings to Locale
                // refresh.
                if (_locale == value) return;
                _locale = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Locale"));
            }
        }
        #endregion

        /// <summary>
        /// The "as" cast yields null when Application.Current is not an instance of this class.
        /// </summary>
        public static App CurrentApp
        {
            get { return Application.Current as App; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        



        /// <summary>
        /// The handler ignores its arguments and queues Shutdown through Dispatcher.BeginInvoke, so
        /// shutdown runs on the application's dispatcher rather than inside the event raiser;
        /// exceptions from subscribing or shutting down are swallowed and leave the application
        /// running.
        /// </summary>
        public void ConnectToLifetimeService()
        {
            if (DemoHelper.ShellActivation.IsInsideOperationWorkspace)
            {
                try
                {
                    DemoHelper.ShellActivation.OnOperationWorkspaceAcquiredInstance += delegate(string[] args)
                    {
                        Dispatcher.BeginInvoke((Common.Core.Action)
                            delegate()
                            {
                                try
                                {
                                    Shutdown();
                                }
                                catch { }
                            });
                    };
                }
                catch { }
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            
            // Arguments are processed before the lifetime subscription is made.
            CommandLineArgsProcessor.ProcessArgs(e.Args);
            ConnectToLifetimeService();
        }

        


        /// <summary>
        /// Copies every entry of the assembly's ".g" resources whose key (lower-cased, '/'-separated)
        /// contains folder, compared lower-cased. Each file keeps only the part of its key after the
        /// last slash and is written under pathToSave, overwriting existing files. For example,
        /// "data/x.bin" becomes pathToSave + "/x.bin".
        /// </summary>
        public static void SaveResourceFolder(string folder, string pathToSave)
        {

            
            // Declared outside the try so the finally block can close the stream of the entry
            // being copied if a read or write throws.
            UnmanagedMemoryStream unmanagedMemory = null;
            // Any exception ends the whole copy silently; files already written stay on disk.
            try
            {
                var resource = Assembly.GetExecutingAssembly();
                CultureInfo cultureI = System.Threading.Thread.CurrentThread.CurrentCulture;
                var rm = new ResourceManager(resource.GetName().Name + ".g", resource);
                // The two true arguments create the set if needed and fall back to parent
                // cultures, so the neutral resources are found when the current culture has none.
                var resourceSet = rm.GetResourceSet(cultureI, true, true);

                

                foreach (DictionaryEntry resourceElement in resourceSet)
                {
                    
                    // This is a substring test, so folder "data" also matches "metadata/y.bin",
                    // and keys from nested subfolders flatten to the same file name, with later
                    // entries overwriting earlier ones.
                    if (resourceElement.Key.ToString().ToLower().IndexOf(folder.ToLower()) >= 0)
                    {

                        // If a matching value is not an UnmanagedMemoryStream the cast gives null
                        // and the next line throws, which the empty catch turns into stopping the
                        // loop.
                        unmanagedMemory = resourceElement.Value as UnmanagedMemoryStream;
                        var data = new byte[unmanagedMemory.Length];
                        unmanagedMemory.Read(data, 0, data.Length);
                        var path = resourceElement.Key.ToString();
                        // For "data/x.bin" LastIndexOf returns 4, so start is 5 and end is 10 - 5
                        // = 5, giving "x.bin"; a key without a slash gives start 0 and keeps the
                        // whole key.
                        int start = path.LastIndexOf("/") + 1;
                        int end = path.Length - start;
                        var newPath = resourceElement.Key.ToString().Substring(start, end);

                        using (var fileStream = new FileStream(pathToSave + "/" + newPath, FileMode.Create))
                        {
                            fileStream.Write(data, 0, data.Length);
                            fileStream.Close();
                        }
                        unmanagedMemory.Close();
                        
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Closing a stream that the loop already closed has no further effect, so this
                // second close is harmless.
                if(unmanagedMemory != null)
                    unmanagedMemory.Close();
            }
        }
    }
}
