// Stand-in for the instrument's platform and hardware: the platform table served by the system,
// the hardware facts (which a caller may set), DMA capture memory, settings and shared utilities.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Runtime.CompilerServices;
using Keysight.SA.Data;
using Agilent.SA.Application;
using Agilent.SA.FrameworkCore;
using Agilent.SA.PlatformDatabase;
using Agilent.SA.Types;

namespace Keysight.NativeMemory.Arrays
{
   /// <summary>
   /// A block of float samples; the hardware would hold it in DMA memory.
   /// </summary>
   public class SingleArray : IDisposable
   {
      private float[] _data;

      public SingleArray(float[] data)
      {
         _data = (float[])data.Clone();
      }

      public int Length
      {
         get { return _data == null ? 0 : _data.Length; }
      }

      public void Dispose()
      {
         _data = null;
      }
   }
}

namespace Agilent.SA.Types
{
   public enum ExtGain
   {
      Pre,
      Ms,
      Bts
   }

   public enum DataSourceSoapp
   {
      UseInput,
      CaptureBuffer
   }

   public enum SignalInput
   {
      RF
   }

   public enum VmaType
   {
      DDemod,
      CustomOfdm
   }
}

namespace Agilent.SA.PlatformDatabase
{
   public interface ILoMapping
   {
      bool HasSpurAvoidance { get; }
   }

   /// <summary>
   /// The local oscillator of the instrument, as the platform table describes it.
   /// </summary>
   public class LoMapping : ILoMapping
   {
      public bool HasSpurAvoidance { get; set; }
   }
}

namespace Agilent.Sa.System
{
   public interface ISystemDataService
   {
      DataDictionary DataDictionary { get; }
   }

   /// <summary>
   /// The system's data: "PlatformDatabase" holds the platform table of the instrument.
   /// </summary>
   public class SystemDataService : ISystemDataService
   {
      public SystemDataService()
      {
         DataDictionary["PlatformDatabase"] = new Hashtable
         {
            { "LOMapping", new LoMapping() },
            { "InitCenterFrequency", 1e9 }
         };
      }

      public DataDictionary DataDictionary { get; } = new DataDictionary();
   }

   /// <summary>
   /// The services that the instrument offers its modes.
   /// </summary>
   public static class InstrumentServiceProvider
   {
      private static readonly Dictionary<Type, object> _services = new Dictionary<Type, object>
      {
         { typeof(ISystemDataService), new SystemDataService() }
      };

      public static T GetService<T>()
      {
         return (T)_services[typeof(T)];
      }
   }
}

namespace Agilent.SA.Instrument.Shared.Eio
{
   /// <summary>
   /// Facts of the instrument's input hardware.
   /// </summary>
   public static class IoUtils
   {
      public static bool IsIfioAsRfio { get; set; }
      public static bool AttenIsAvailable { get; set; }
      public static bool InternalPreampAvailable { get; set; }
      public static bool PreselScpiAvailable { get; set; }
      public static bool RFInputPowerRangingAvailable { get; set; }

      /// <summary>
      /// The licence store refuses external mixing.
      /// </summary>
      public static bool ExtMixerIsLicensed
      {
         get { return false; }
      }
   }

   public class InternalCenterFreqStateFactory : StateFactory
   {
      public InternalCenterFreqStateFactory(DataDictionary dataDictionary) : base(dataDictionary)
      {
      }
   }
}

namespace Agilent.SA.RSA
{
   public class VmaModeStateFactory : StateFactory
   {
      public VmaModeStateFactory(DataDictionary dataDictionary, bool isDDemodLicensed, bool addScpi) : base(dataDictionary)
      {
      }
   }
}

namespace Agilent.SA.Utils
{
   /// <summary>
   /// The appSettings of the calling assembly's own .dll.config file.
   /// </summary>
   public class AssemblySettings
   {
      private readonly KeyValueConfigurationCollection _settings;

      [MethodImpl(MethodImplOptions.NoInlining)]
      public AssemblySettings()
      {
         _settings = ConfigurationManager.OpenExeConfiguration(Assembly.GetCallingAssembly().Location).AppSettings.Settings;
      }

      public string this[string key]
      {
         get { return _settings[key]?.Value; }
      }
   }

   public static class DDUtil
   {
      /// <summary>
      /// The entry of that name; throws, naming it, when there is none.
      /// </summary>
      public static object NullCheck(DataDictionary dataDictionary, string name)
      {
         return dataDictionary[name] ?? throw new KeyNotFoundException("No data dictionary entry named " + name);
      }
   }

   public static class FreqAdjUtilities
   {
      /// <summary>
      /// The initial center frequency that the platform table gives.
      /// </summary>
      public static double SetNcpObtInitCenterFreq(Hashtable platformDatabase)
      {
         return (double)platformDatabase["InitCenterFrequency"];
      }

      public static void InitializeDefaultAndValue(IFrequencyParameter frequency, double value, SignalInput input)
      {
         frequency.DefaultValue = frequency.Value = value;
      }
   }

   public static class GlobalStateUtility
   {
      public static void InitGlobalCenterFrequencySupportedState(DataDictionary dataDictionary)
      {
      }
   }

   public static class DataCollector
   {
      public static void Collect(object source, ApplicationBase app, bool collectNow, Keysight.Ccl.Api.UI.Scpi.ScpiExtender scpiExtender)
      {
      }
   }
}
