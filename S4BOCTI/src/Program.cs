using System;
using System.Runtime.InteropServices;
using log4net.Repository.Hierarchy;
using System.Reflection;
using System.IO;
using S4BOCTILib;
using System.Threading;
using System.Configuration;
using System.Diagnostics;

namespace S4BOCTI
{
  class Program
  {
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    static void Main(string[] args)
    {
      try
      {
        //In this Console application we need to make sure that multiple instances are NOT
        //started by having the second Console application terminate.

        // #2978 new mutex usage
        String guidString = string.Format(System.Globalization.CultureInfo.InvariantCulture, "Global\\S4BOCTI~{0}~{1}~08F50D73-6A43-464E-BA26-1F48C76DEF9E", System.Environment.UserDomainName, System.Environment.UserName);
        bool mutexCreated;
        // The Global\ prefix makes the name visible to every session, and the name holds domain
        // and user, so a second copy for the same user exits even from another session while other
        // users run their own copy.
        System.Threading.Mutex appSingleton = new Mutex(true, guidString, out mutexCreated); // will not be GC collected during main() duration
        if (!mutexCreated)
        {
          Console.WriteLine("S4BOCTI is already running");
          return;
        }

        // log4net must be configured before its appenders are read. Only the first file appender
        // gets redirected, and ActivateOptions reopens it at the new path.
        log4net.Config.XmlConfigurator.Configure();
        // #2460 select log file in MyDocuments folder, based on log filename of this application
        foreach (log4net.Appender.IAppender ap in ((Hierarchy)log4net.LogManager.GetRepository()).Root.Appenders)
        {
          if (ap is log4net.Appender.FileAppender)
          {
            log4net.Appender.FileAppender fap = (log4net.Appender.FileAppender)ap;
            string myDocs = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            System.IO.FileInfo fi = new System.IO.FileInfo(fap.File);
            // Only the file name is kept, so a configured file logs\S4BOCTI.log becomes
            // <Documents>\CTI Data Connector - S4B Link\logs\S4BOCTI.log.
            fap.File = string.Format(System.IO.Path.Combine(myDocs, @"CTI Data Connector - S4B Link\logs") + @"\{0}", fi.Name);
            fap.ActivateOptions();
            break;
          }
        }

        Assembly assembly = Assembly.GetExecutingAssembly();
        string versionbinary = assembly.GetName().Version.ToString();
        var fileInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
        // Major and minor are joined without a separator, so file version 4.5.x.y gives "45".
        string applicationVersion = fileInfo.FileMajorPart.ToString() + fileInfo.FileMinorPart.ToString();

        // Optional command line arguments in this order
        // S4BOCTI.exe OCTIURL OCTIUsername OCTIPassword
        string OCTIURL = "";
        string OCTIUser = "";
        string OCTIPW = "";

        System.Console.WriteLine("S4BOCTI " + versionbinary + " started...");
        log.Info("S4BOCTI " + versionbinary + " started...");

        log.Info("S4BOCTI running for user " + System.Environment.UserDomainName + @"\" + System.Environment.UserName);

        // Arguments are positional, so a password can only be given after a URL and user.
        if (args.Length >= 1)
          OCTIURL = args[0];
        if (args.Length >= 2)
          OCTIUser = args[1];
        if (args.Length >= 3)
          OCTIPW = args[2];

        // Also look in app.config
        if (string.IsNullOrEmpty(OCTIURL))
        {
          OCTIURL = ConfigurationManager.AppSettings["OCTIURL"]; // URL can be loaded from app.config
        }
        if (string.IsNullOrEmpty(OCTIUser))
        {
          OCTIUser = ConfigurationManager.AppSettings["OCTIUser"]; // Use only from for Desktops
        }

        Console.WriteLine("using URL " + OCTIURL + " for user " + OCTIUser);

        // Proxy settings from app.config
        /* #3490 fall back to system default proxy if not specified */
        string ProxyURL = ConfigurationManager.AppSettings["ProxyURL"];
        string ProxyUser = ConfigurationManager.AppSettings["ProxyUser"];
        string ProxyPW = ConfigurationManager.AppSettings["ProxyPW"];
        if (string.IsNullOrEmpty(ProxyURL))
        {
          ProxyURL = "";
        }
        if (string.IsNullOrEmpty(ProxyUser))
        {
          ProxyUser = "";
        }
        if (string.IsNullOrEmpty(ProxyPW))
        {
          ProxyPW = "";
        }

        // additional parameter settings from app.config
        /* #2395 add authPassThrough parameter */
        string AdditionalParametersIncoming = ConfigurationManager.AppSettings["AdditionalParametersIncoming"];
        if (string.IsNullOrEmpty(AdditionalParametersIncoming))
        {
          AdditionalParametersIncoming = "";
        }
        else
        {
          AdditionalParametersIncoming = AdditionalParametersIncoming.Trim();
        }

        // Create S4B "control" and start signin/OCTI authentication
        S4BOCTILib.S4BOCTI s4BOCTI = new S4BOCTILib.S4BOCTI(ConfigurationManager.AppSettings["SwitchURL"], OCTIURL, OCTIUser, OCTIPW, versionbinary, applicationVersion, ProxyURL, ProxyUser, ProxyPW, AdditionalParametersIncoming);

        // Runs until the library sets doStopMe, so stopping can take up to 2.5 seconds.
        while (!s4BOCTI.doStopMe)
        {
          System.Threading.Thread.Sleep(2500);
        }

        Console.WriteLine("S4BOCTI ended.");

        GC.KeepAlive(appSingleton); // #2978 mutex needs to stay until app shuts down
      }
      catch (Exception ex)
      {
        // Errors go only to the console, since logging may not be set up yet.
        Console.WriteLine("Error in S4BOCTI:" + ex.Message);
      }
    }
  }
}
