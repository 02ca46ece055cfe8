/*
 * Builds an ApplicationInstance from the command line and hands it to ApplicationBase.Run, with
 * two static handlers attached first. The two options set its flags and every other argument
 * becomes its message. As the tests show, the first start reports itself primary and opens its
 * form, while a later start passes its words to that first process, which prints them.
 */
using ApplicationServices;
using DSInterProcessCommunicator;
using System;
using System.Collections.Generic;

namespace Example
{
    public class Program : ApplicationBase
    {
        public static void Main(string[] args)
        {
            ApplicationInstance applicationInstance = new ApplicationInstance();
            applicationInstance.MutexName = "Global\\ApplicationServices.Example";
            applicationInstance.ApplicationShortName = "ApplicationServices.Example";
            applicationInstance.ApplicationMajorVersionNumber = 1;
            List<string> words = new List<string>();
            // Options are matched exactly and may appear anywhere. Other arguments keep their
            // order, so "hello --background world" gives a background instance with the words
            // hello and world.
            foreach (string arg in args)
            {
                if (arg == "--background")
                {
                    applicationInstance.IsBackgroundInstance = true;
                }
                else if (arg == "--new-window")
                {
                    applicationInstance.InvokePrimaryInstance = false;
                }
                else
                {
                    words.Add(arg);
                }
            }
            applicationInstance.Message = words.ToArray();
            ApplicationBase.CreateMainFormNotification += new EventHandler<EventArgs>(Program.OnCreateMainForm);
            ApplicationBase.InstanceMsgReceivedNotification += new EventHandler<MessageReceivedEventArgs>(Program.OnInstanceMessageReceived);
            ApplicationBase.Run(applicationInstance);
        }

        // Stands for the main window: it stays open until a line or the end of standard input.
        private static void OnCreateMainForm(object sender, EventArgs e)
        {
            Console.WriteLine("Primary instance: " + ApplicationBase.IsPrimaryInstance);
            Console.ReadLine();
        }

        private static void OnInstanceMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // The cast holds because the client sends the type name along with the message, so the
            // string array from Main arrives as a string array. The words hello and world print
            // "Received: hello world".
            Console.WriteLine("Received: " + string.Join(" ", (string[])e.Message));
        }
    }
}
