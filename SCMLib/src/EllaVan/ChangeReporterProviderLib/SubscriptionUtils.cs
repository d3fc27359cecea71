/*
 * Sends report subscriptions through a mailer loaded at run time from an assembly in the core
 * folder. The assembly path is the core path joined with SubscriptionAssemblyInfo.AssemblyName.
 * The type named by SubscriptionMailerType is created from that assembly, cast to
 * ISubscriptionMailer and asked to send, and any warnings come back from the mailer.
 */
using System;
using sessioninterfaces;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using EllaVanLib;

namespace EllaVan.ChangeReporterProviderLib
{
    public class SubscriptionUtils
    {

        public static void SendSubscription(EllaVanLib.ISMTPSettings server, SubscriptionMailParameters subscriptionMailParameters, out string[] warnings)
        {
            string strAssembly = SubscriptionAssemblyInfo.AssemblyName;
            string strCorePath = Shared_Methods.GetEMC_CorePath();


            string strCompleteAssemblyPath = Path.Combine(strCorePath, strAssembly);
            string className = SubscriptionAssemblyInfo.SubscriptionMailerType;

            // A missing file fails early, with the full path in the message, instead of producing
            // a load error from CreateInstanceFrom.
            if (!File.Exists(strCompleteAssemblyPath))
            {
                throw new FileNotFoundException(string.Format("Subscription Error: Can't load {0}. File {1} not found. If you do not need subscryption you may disable it in requester options.", SubscriptionAssemblyInfo.AssemblyName, strCompleteAssemblyPath));
            }


            //@ effectively load assembly

            ObjectHandle handle = Activator.CreateInstanceFrom(strCompleteAssemblyPath, className);

            // Throws InvalidCastException if the loaded type does not implement
            // ISubscriptionMailer.
            ISubscriptionMailer subscriptionmMailer = (ISubscriptionMailer)handle.Unwrap();
            subscriptionmMailer.SendSrsReports(server, subscriptionMailParameters, out warnings);
            return;



        }
    }
}
