// Stand-in for the instrument framework that hosts a mode: the application base, its data
// dictionary and parameters, the SCPI tree and the state factories. It keeps what it is given and
// runs what it is handed; the real framework does much more.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;
using Agilent.SA.FrameworkCore;
using Agilent.SA.InstInterfaces;

namespace Keysight.Ccl.Api.UI.Scpi
{
   /// <summary>
   /// Maps each SCPI command header to a handler and runs command lines against them.
   /// </summary>
   public class ScpiTree
   {
      private readonly Dictionary<string, Func<string, string>> _commands =
         new Dictionary<string, Func<string, string>>(StringComparer.OrdinalIgnoreCase);

      public void Add(string command, Func<string, string> handler)
      {
         _commands[command] = handler;
      }

      /// <summary>
      /// Runs one command line; the header is looked up and handed the rest of the line. A query
      /// returns its answer, any other command returns null.
      /// </summary>
      public string Execute(string line)
      {
         string[] parts = line.Trim().Split(new[] { ' ' }, 2);
         return _commands[parts[0]](parts.Length > 1 ? parts[1].Trim() : string.Empty);
      }
   }

   /// <summary>
   /// The framework's SCPI extension point handed to the factories; nothing is kept in it here.
   /// </summary>
   public class ScpiExtender
   {
   }
}

namespace Keysight.SA.Data
{
   /// <summary>
   /// Named entries of a mode: parameters, actions and tables.
   /// </summary>
   public class DataDictionary
   {
      private readonly Dictionary<string, object> _entries = new Dictionary<string, object>();

      /// <summary>
      /// The entry of that name, or null when there is none.
      /// </summary>
      public object this[string name]
      {
         get
         {
            object entry;
            _entries.TryGetValue(name, out entry);
            return entry;
         }
         set { _entries[name] = value; }
      }

      public IEnumerable<object> Values
      {
         get { return _entries.Values; }
      }

      public T SafeGet<T>(string name)
      {
         return (T)this[name];
      }
   }

   /// <summary>
   /// A parameter that a preset sets back to its default.
   /// </summary>
   public interface IParameter
   {
      void Preset();
   }

   public interface IParameter<T> : IParameter
   {
      T Value { get; set; }
      T DefaultValue { get; set; }
      bool Enabled { get; set; }
      bool AllowReentrantCalls { get; set; }
   }

   public interface IBooleanParameter : IParameter<bool>
   {
   }

   public interface IEnumParameter : IParameter<Enum>
   {
   }

   public interface IFrequencyParameter : IParameter<double>
   {
   }

   public interface IRelativeAmplitudeParameter : IParameter<double>
   {
      object StepProvider { get; set; }
      object RpgProvider { get; set; }
      object EntryQuantizer { get; set; }
   }

   /// <summary>
   /// A value with a default; it starts enabled and at its default.
   /// </summary>
   public class Parameter<T> : IParameter<T>
   {
      public Parameter(T defaultValue)
      {
         Value = DefaultValue = defaultValue;
      }

      public T Value { get; set; }
      public T DefaultValue { get; set; }
      public bool Enabled { get; set; } = true;
      public bool AllowReentrantCalls { get; set; }

      public void Preset()
      {
         Value = DefaultValue;
      }
   }

   public class BooleanParameter : Parameter<bool>, IBooleanParameter
   {
      public BooleanParameter(bool defaultValue) : base(defaultValue)
      {
      }
   }

   public class EnumParameter : Parameter<Enum>, IEnumParameter
   {
      public EnumParameter(Enum defaultValue) : base(defaultValue)
      {
      }
   }

   public class FrequencySetParameter : Parameter<double>, IFrequencyParameter
   {
      public FrequencySetParameter(double defaultValue) : base(defaultValue)
      {
      }
   }

   public class RelativeAmplitudeParameter : Parameter<double>, IRelativeAmplitudeParameter
   {
      public RelativeAmplitudeParameter(double defaultValue) : base(defaultValue)
      {
      }

      public object StepProvider { get; set; }
      public object RpgProvider { get; set; }
      public object EntryQuantizer { get; set; }
   }

   /// <summary>
   /// An action that runs the delegate it is handed.
   /// </summary>
   public class ImmediateAction
   {
      public Delegate CallbackDelegate { get; set; }

      public void Invoke()
      {
         CallbackDelegate.DynamicInvoke();
      }
   }
}

namespace Agilent.SA.InstInterfaces
{
   /// <summary>
   /// What the framework knows of an application when it loads it.
   /// </summary>
   public interface IApplicationInfo
   {
   }

   public interface IMeasurement
   {
      string Name { get; }
   }
}

namespace Agilent.SA.FrameworkCore
{
   /// <summary>
   /// Creates a group of parameters in a data dictionary when its manager adds it.
   /// </summary>
   public class StateFactory
   {
      protected readonly DataDictionary _dataDictionary;

      public StateFactory(DataDictionary dataDictionary)
      {
         _dataDictionary = dataDictionary;
      }

      public virtual void Create()
      {
      }
   }

   /// <summary>
   /// Runs the factories it is given.
   /// </summary>
   public class StateFactoryManager : IDisposable
   {
      public StateFactoryManager(DataDictionary dataDictionary, ScpiExtender scpiExtender)
      {
      }

      public void Add(StateFactory factory, bool addScpi)
      {
         factory.Create();
      }

      public void Dispose()
      {
      }
   }

   /// <summary>
   /// The framework's event hub; nothing is raised through it here.
   /// </summary>
   public class EventsManager
   {
   }

   /// <summary>
   /// How a parameter is shared between modes: its SCPI path and, optionally, the measurements
   /// it is limited to.
   /// </summary>
   public class SharingInfo
   {
      public SharingInfo(string scpiPath, List<string> measurements = null)
      {
         ScpiPath = scpiPath;
         Measurements = measurements;
      }

      public SharingInfo(string scpiPath, bool shareValue, bool shareState) : this(scpiPath)
      {
      }

      public string ScpiPath { get; }
      public List<string> Measurements { get; }
   }

   public static class StateSharing
   {
      public static void Configure(Agilent.SA.Application.ApplicationBase app, Dictionary<string, SharingInfo> sharingTable)
      {
      }
   }
}

namespace Agilent.SA.Application
{
   /// <summary>
   /// The base of every mode: its data dictionary, its measurements and the calls through which the
   /// framework drives it. The members marked host-side are what the framework itself calls.
   /// </summary>
   public abstract class ApplicationBase : IDisposable
   {
      protected Dictionary<string, SharingInfo> _sharingTable = new Dictionary<string, SharingInfo>();
      protected ScpiExtender _scpiExtender = new ScpiExtender();

      private readonly List<IMeasurement> _measurements = new List<IMeasurement>();
      private readonly List<IMeasurement> _available = new List<IMeasurement>();
      private IMeasurement _defaultMeasurement;

      public event EventHandler MeasurementSwappedEvent;

      public string ApplicationName { get; protected set; }
      public int HelpContext { get; protected set; }
      public DataDictionary DataDictionary { get; } = new DataDictionary();
      public EventsManager EventsManager { get; } = new EventsManager();
      public ScpiExtender ScpiExtender
      {
         get { return _scpiExtender; }
      }
      public IMeasurement CurrentMeasurement { get; private set; }
      public bool AmplitudeCorrectionOn { get; private set; }
      public bool Paused { get; set; }

      /// <summary>
      /// Host-side: the measurements that can be selected, in the order they were added.
      /// </summary>
      public IReadOnlyList<IMeasurement> AvailableMeasurements
      {
         get { return _available; }
      }

      public virtual void Initialize(IApplicationInfo appInfo, string measName)
      {
      }

      /// <summary>
      /// Sets every parameter in the data dictionary back to its default.
      /// </summary>
      public virtual void Preset(bool ieee)
      {
         foreach (IParameter parameter in DataDictionary.Values.OfType<IParameter>())
         {
            parameter.Preset();
         }
      }

      protected virtual void DoStart()
      {
      }

      protected virtual void DoStop()
      {
      }

      protected virtual void AddScpi(ScpiTree theTree)
      {
      }

      public virtual void ReleaseResources()
      {
      }

      public void Dispose()
      {
         Dispose(true);
      }

      protected virtual void Dispose(bool disposing)
      {
      }

      /// <summary>Host-side: starts the mode.</summary>
      public void Start() => DoStart();

      /// <summary>Host-side: stops the mode.</summary>
      public void Stop() => DoStop();

      /// <summary>Host-side: builds the mode's SCPI commands into the tree.</summary>
      public void BuildScpi(ScpiTree theTree) => AddScpi(theTree);

      /// <summary>
      /// Host-side: makes the available measurement of that name current and tells the mode.
      /// </summary>
      public void SelectMeasurement(string name)
      {
         CurrentMeasurement = _available.Single(m => m.Name == name);
         MeasurementSwappedEvent?.Invoke(this, EventArgs.Empty);
      }

      protected void AddMeasurement(IMeasurement measurement)
      {
         _measurements.Add(measurement);
         _available.Add(measurement);
      }

      /// <summary>
      /// Any measurement that was added, available or not; null when there is none of that name.
      /// </summary>
      public IMeasurement GetMeasurement(string name)
      {
         return _measurements.Find(m => m.Name == name);
      }

      /// <summary>
      /// Takes the measurement off the available list; when it was current, the default takes its
      /// place and the mode is told.
      /// </summary>
      protected void RemoveMeasurement(IMeasurement measurement)
      {
         if (measurement == null || !_available.Remove(measurement))
         {
            return;
         }
         if (measurement == CurrentMeasurement)
         {
            CurrentMeasurement = _defaultMeasurement;
            MeasurementSwappedEvent?.Invoke(this, EventArgs.Empty);
         }
      }

      protected void EnableMeasurements(ArrayList measurements)
      {
         foreach (IMeasurement measurement in measurements)
         {
            if (!_available.Contains(measurement))
            {
               _available.Add(measurement);
            }
         }
      }

      /// <summary>
      /// Keeps the default, and makes the available measurement named measName current, else the
      /// default.
      /// </summary>
      protected void SetDefaultOrSelectedMeasurement(IMeasurement defaultMeasurement, string measName)
      {
         _defaultMeasurement = defaultMeasurement;
         CurrentMeasurement = _available.Find(m => m.Name == measName) ?? defaultMeasurement;
      }

      protected void CoupleParameters()
      {
      }

      protected void SetAmplitudeCorrectionStates(bool on)
      {
         AmplitudeCorrectionOn = on;
      }
   }

   public static class ApplicationScpiExtensions
   {
      /// <summary>
      /// Adds :INITiate:PAUSe and :INITiate:RESume, which pause and resume the application.
      /// </summary>
      public static void AddInitPauResCommands(this ApplicationBase app, ScpiTree theTree)
      {
         theTree.Add(":INITiate:PAUSe", argument => { app.Paused = true; return null; });
         theTree.Add(":INITiate:RESume", argument => { app.Paused = false; return null; });
      }
   }
}
