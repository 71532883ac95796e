/*
 * Builds the vector modulation analyzer mode and keeps its measurements, shared parameters and IQ
 * capture buffer in step with the instrument and its license. The constructor creates the mode's
 * own parameters. Initialize then runs these steps in order: it clones the platform table and
 * writes the license state into it, registers state factories, and adds the measurements the
 * product family allows. It then picks a default measurement, configures parameter sharing,
 * subscribes a measurement-switch handler, and finally enables or removes the DDemod and OFDM
 * measurements by license. The same license step runs again on license-change events and on every
 * preset. The capture buffer is filled by the current IQ capture measurement through an immediate
 * action and is disposed on resource release and on dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.NativeMemory.Arrays;
using Keysight.SA.Data;
using Agilent.SA.Application;
using Agilent.SA.Data.ModeException;
using Agilent.SA.FrameworkCore;
using Agilent.SA.Instrument.Shared.Eio;
using Agilent.SA.InstInterfaces;
using Agilent.SA.LogicalLicenseInterfaces;
using Agilent.SA.LicenseHandlerInterfaces;
using Agilent.SA.Measurements;
using Agilent.SA.Measurements.Acpr;
using Agilent.SA.Measurements.ChannelPower;
using Agilent.SA.Measurements.Ccdf;
using Agilent.SA.Measurements.Dpx;
using Agilent.SA.Measurements.EmbeddedLO;
using Agilent.SA.Measurements.MonitorSpectrum;
using Agilent.SA.Measurements.OccupiedBW;
using Agilent.SA.Measurements.Sem;
using Agilent.SA.Measurements.SpuriousEmission;
using Agilent.SA.Measurements.Waveform;
using Agilent.SA.Measurements.DDemod;
using Agilent.SA.Measurements.CustomOfdm;
using Agilent.SA.Utils;
using Agilent.SA.Utils.Messages;
using Agilent.SA.PlatformDatabase;
using Agilent.SA.LoadIQProtocolFile;
using Agilent.SA.Types;
using Keysight.SA.Measurements.PAvT;
using Agilent.Sa.System;
using Agilent.Sa.System.AwgSystem;
using Agilent.SA.RSA;
using Agilent.SA.RSA.Configuration;
using Keysight.SA.Measurements.ACPR;
using Keysight.SA.InstConfInterfaces;
using Xsa.Measurement.Core;

using static Agilent.SA.Measurements.InstrumentMetaModeParams;

namespace Agilent.SA.Vma
{
   /// <summary>
   /// The Vector Modulation Analyzer application
   /// </summary>
   public class VmaApplication : ApplicationBase, IIQCaptureApplication
   {
      public const int MAX_NUM_OF_TRACE_INDEX = 50;

      /// <summary>
      /// Created in AddDigitalDemod whatever the license; SetMeasurementLicense looks it up by its
      /// Name to enable it or remove it from the application.
      /// </summary>
      private DDemodMeasurement _dDemodMeasurement;
      /// <summary>
      /// Created in AddCustomOfdm whatever the license and enabled or removed by
      /// SetMeasurementLicense in the same way as the DDemod measurement.
      /// </summary>
      private CustomOfdmMeasurement _customOfdmMeasurement;

      /// <summary>
      /// Passed as the default measurement to SetDefaultOrSelectedMeasurement for every product
      /// family except MeasRX.
      /// </summary>
      private VmaMonitorSpectrumMeas _monitorSpecMeas;
      private VmaWaveformMeas _waveformMeas;
      /// <summary>
      /// Passed as the default measurement to SetDefaultOrSelectedMeasurement when the product
      /// family is MeasRX.
      /// </summary>
      private VmaChpMeas _chpMeas;
      private VmaObwMeas _obwMeas;
      private VmaCcdfMeas _ccdfMeas;
      private VmaAcprMeas _acpMeas;
      /// <summary>
      /// Stays null on MeasRX and WidebandVector instruments, because Initialize skips AddSem for
      /// those families.
      /// </summary>
      private VmaSemMeas _semMeas;
      /// <summary>
      /// Stays null on MeasRX and WidebandVector instruments, because AddSpuriousEmission is
      /// skipped for them as well.
      /// </summary>
      private VmaSpurMeas _spurMeas;

      // Platform data base information
      private Hashtable _platformDatabase;

      // Parameter declarations
      private IEnumParameter _extGainValueSelect;
      /// <summary>
      /// Created in Initialize from the data dictionary and the events manager; the field keeps a
      /// reference to the instance for the application's lifetime.
      /// </summary>
      private NoiseReducParamEvents _noiseReducParamEvents;
      private IEnumParameter _optAttenMinClip;
      private ImmediateAction _preselectorCenter;
      private CommonPreselectorCenter _commonPreselCenter;

      private IRelativeAmplitudeParameter _peakToMeanRatio;
      /// <summary>
      /// Built in InitializeDataObjects with this application passed in; its SCPI commands are
      /// added to the tree in AddScpi.
      /// </summary>
      private CalcDataCompPeak _calcDataCompPeak;
      /// <summary>
      /// Registers "Calculate Climits Fail" in the data dictionary. MeasurementSwitched sets that
      /// entry to true on every switch, and Initialize passes this object to DataCollector.
      /// </summary>
      private CalcClimitsFail _calcClimitsFail;
      
      // Requirement 724
      private IEnumParameter _dataSource;
      /// <summary>
      /// Has no callback until InitializeDataObjectByMode points it at
      /// DoCurrentMeasToCaptureBuffer, so Initialize must finish before the action is fired.
      /// </summary>
      private ImmediateAction _currentMeasToCaptureBuffer;
      /// <summary>
      /// Mirrors whether CaptureBuffer holds data: UpdateStatusForCaptureBuffer sets it true only
      /// for a non-null buffer with at least one element.
      /// </summary>
      private IBooleanParameter _isCaptureBufferValid;
      /// <summary>
      /// Created only on WidebandVector instruments, because Initialize calls AddPAvT only for that
      /// family.
      /// </summary>
      private VmaWidebandObtPAvTMeas _pavtMeas;

      /// <summary>
      /// The base constructor runs first, then the name is set and the mode's own parameters are
      /// registered, so the entries exist before Initialize is called.
      /// </summary>
      public VmaApplication() : base()
      {
         // It has to be "VMA" as it is used in great numbers all over our code to look for the application name.
         ApplicationName = "VMA";
         HelpContext = 44200;

         // Must run in the constructor: InitializeDataObjectByMode and MeasurementSwitched use
         // _currentMeasToCaptureBuffer, _dataSource and "Calculate Climits Fail" during
         // Initialize.
         InitializeDataObjects();
      }

      /// <summary>
      /// Creates the mode's own parameters and actions, and registers each in the data dictionary
      /// by name.
      /// </summary>
      private void InitializeDataObjects()
      {
         // Defaults to Pre; DoStart also sets this selector back to Pre on every start.
         _extGainValueSelect = new EnumParameter(ExtGain.Pre);
         DataDictionary["Ext Gain Value Select"] = _extGainValueSelect;

         // Defaults to UseInput. MeasurementSwitched sets it back to UseInput and disables it
         // whenever the current measurement is not an IQ capture measurement.
         _dataSource = new EnumParameter(DataSourceSoapp.UseInput);
         DataDictionary["Data Source"] = _dataSource;

         _currentMeasToCaptureBuffer = new ImmediateAction();
         DataDictionary["Current Meas To Capture Buffer"] = _currentMeasToCaptureBuffer;

         // Starts false because no capture has been stored yet; UpdateStatusForCaptureBuffer
         // recomputes it after each store.
         _isCaptureBufferValid = new BooleanParameter(false);
         DataDictionary["Capture Buffer Valid"] = _isCaptureBufferValid;

         // CalcClimitsFail registers "Calculate Climits Fail" itself.
         _calcClimitsFail = new CalcClimitsFail(DataDictionary);
         // Receives the application itself rather than the dictionary; unlike CalcClimitsFail, no
         // dictionary entry is made for it here.
         _calcDataCompPeak = new CalcDataCompPeak(this);
      }

      /// <summary>
      /// This is called when the application is selected.  Everything is set up
      /// to safely reference the application's parameters in a safe fashion.  For more
      /// advanced applications, calls might need to be deferred to the PowerOnPreset phase
      /// so that other applications can safely set their initial module configuration.
      /// </summary>
      /// <param name="appInfo">The application information</param>
      /// <param name="measName">The measurement to select</param>
      public override void Initialize(IApplicationInfo appInfo, string measName)
      {
         // Base initialization runs before anything below reads DataDictionary, _scpiExtender or
         // EventsManager.
         base.Initialize(appInfo, measName);

         AssemblySettings settings = new AssemblySettings();
         // The version string read here is appended to "VMA." to form the feature key that every
         // measurement receives through ConstructRelationWithMac.
         string appVersion = settings["ApplicationVersion"];

         // Must come before the factory block: it fills _platformDatabase with the DDemod license
         // flag read below and publishes "PlatformDatabase", which AddWaveform reads.
         GetPlatformInformation();

         // The using block disposes the factory manager once the factories inside have been added,
         // before any measurement is created.
         using (StateFactoryManager factory = new StateFactoryManager(DataDictionary, _scpiExtender))
         {
            // Mode, Trigger and Acquisition parameters
            factory.Add(new ModeTriggerParamFactory(DataDictionary, _scpiExtender), true);
            // 569: Create accessible measurements for RSAs
            bool isDDemodLicensed = false;
            // A null table or a missing key leaves the flag false, so the mode state factory is
            // then built as if DDemod were unlicensed.
            if (_platformDatabase != null && _platformDatabase.ContainsKey("IsDDemodEnabled"))
            {
               isDDemodLicensed = (bool)_platformDatabase["IsDDemodEnabled"];
            }
            // The DDemod license flag is passed into the mode state factory here, as it stands at
            // Initialize time.
            factory.Add(new VmaModeStateFactory(DataDictionary, isDDemodLicensed, true), true);
            // Only constructed here and held in a field; nothing else in this class calls into it.
            _noiseReducParamEvents = new NoiseReducParamEvents(DataDictionary, EventsManager);

            // Add the Input state factories
            if (IoUtils.IsIfioAsRfio)
            {
               // The internal center frequency factory is added only when IF I/O serves as RF I/O,
               // the same condition InitializeDataObjectByMode uses for its center frequency
               // default.
               factory.Add(new InternalCenterFreqStateFactory(DataDictionary), true);
            }
         }

         // Each Add method below passes this key to its measurement's ConstructRelationWithMac
         // before calling AddMeasurement.
         string featureKeyName = "VMA." + appVersion;

         // Measurements are added in a fixed order. DDemod and OFDM are always built here; their
         // license is applied only at the end of Initialize by SetMeasurementLicense, which can
         // remove them again.
         AddChannelPower(featureKeyName);
         AddWaveform(featureKeyName);
         AddMonitorSpectrum(featureKeyName);
         AddDigitalDemod(featureKeyName);
         AddCustomOfdm(featureKeyName);
         AddObw(featureKeyName);
         AddCcdf(featureKeyName);
         AddAcpr(featureKeyName);
         // PAvT exists only on WidebandVector instruments, so _pavtMeas is null on every other
         // family.
         if (LicenseUtil.InstrumentProductFamily == ProductFamilyEnum.WidebandVector)
         {
            AddPAvT(featureKeyName);
         }
         // Requirement 1005 - Vector Modulation Analyzer - Scalar features not available
         if (LicenseUtil.InstrumentProductFamily != ProductFamilyEnum.MeasRX &&
            LicenseUtil.InstrumentProductFamily != ProductFamilyEnum.WidebandVector)
         {
            // SEM and spurious emission are added for every family except MeasRX and
            // WidebandVector.
            AddSem(featureKeyName);
            AddSpuriousEmission(featureKeyName);
         }

         // For Meas RX, Channel Power is default measurement.
         // For all others, Monitor Spectrum is default measurement.
         if (LicenseUtil.InstrumentProductFamily != ProductFamilyEnum.MeasRX)
         {
            // Both branches pass the requested measName together with the family's default
            // measurement.
            SetDefaultOrSelectedMeasurement(
                _monitorSpecMeas, measName);
         }
         else
         {
            SetDefaultOrSelectedMeasurement(
                _chpMeas, measName);
         }

         
         
         // Runs after every measurement has been added, so the sharing table is configured against
         // the full measurement set.
         ParameterSharing();
         // The limit-fail object is collected once the sharing table is in place.
         DataCollector.Collect(_calcClimitsFail, this, false, this.ScpiExtender);

         // Needs "Mechanical Atten", "Mechanical Atten Step Size" and the center frequency entries
         // already in the dictionary, so it follows the state factories.
         InitializeDataObjectByMode();

         //Get Notified of Measurement switch after the app is set up.
         MeasurementSwappedEvent += MeasurementSwitched;
         // Calling the handler once by hand applies the data-source enable state and the
         // limit-fail reset to the measurement selected above, without waiting for the first swap
         // event.
         MeasurementSwitched(this, EventArgs.Empty);

         IBooleanParameter electricalAttenState = DataDictionary.SafeGet<IBooleanParameter>("Electrical Atten State");
         // this allows reentrant calls...
         electricalAttenState.AllowReentrantCalls = true;
         // Default and current value are both set to true, so the electrical attenuator is on both
         // now and after a preset to default.
         electricalAttenState.DefaultValue = true;
         electricalAttenState.Value = true;

         IEnumParameter preAdjustAtten = DataDictionary.SafeGet<IEnumParameter>("Pre-Adjust Atten");
         // Reentrant calls are allowed on "Pre-Adjust Atten", just as on the electrical attenuator
         // state above.
         preAdjustAtten.AllowReentrantCalls = true;

         // Initializes the global center frequency support state from the dictionary before the
         // license step.
         GlobalStateUtility.InitGlobalCenterFrequencySupportedState(DataDictionary);
         // Runs last, because it looks up the DDemod and OFDM measurements, which must already
         // have been added, and then enables or removes them.
         SetMeasurementLicense();
      }

      /// <summary>
      /// Base configuration used by most measurements: the 75 ohm RF2 input is off and both
      /// amplitude-correction supports are on. External mixing is set only when the external mixer
      /// is licensed; otherwise it keeps MeasConfig's own default.
      /// </summary>
      private MeasConfig CreateMeasConfig() 
      {
         var measConfig = new MeasConfig();
         measConfig.Support_RF2_Input_75ohm = false;

         measConfig.SupportAmpcor = true;
         measConfig.SupportMPAdapterAmpcor = true;
         if (IoUtils.ExtMixerIsLicensed)
         {
            measConfig.SupportExternalMixing = true;
         }

         return measConfig;
      }

      /// <summary>
      /// Adds baseband IQ support on top of the base configuration; used by PAvT, CCDF, DDemod and
      /// OFDM.
      /// </summary>
      private MeasConfig CreateIqMeasConfig() 
      {
         var iqMeasConfig = CreateMeasConfig();
         iqMeasConfig.SupportBBIQ = true;

         return iqMeasConfig;
      }

      #region Measurement Construction Methods

      /// <summary>
      /// Builds its own WaveformMeasConfig instead of CreateMeasConfig and turns off auto IF type,
      /// the BTS/MS external gain, CF step, fast capture and aux wideband.
      /// </summary>
      private void AddWaveform(string appName)
      {
         WaveformMeasConfig config =
            new WaveformMeasConfig();
         config.UseAutoIFType = false;
         config.UseExtGainBtsMs = false;
         config.UseCFStep = false;
         config.SupportFastCapture = false;
         config.SupportAuxWB = false;
         config.SupportAmpcor = true;
         config.SupportMPAdapterAmpcor = true;

         if (IoUtils.ExtMixerIsLicensed)
         {
            config.SupportExternalMixing = true;
         }

         // The phase noise option table depends on whether the LO supports spur avoidance
         Hashtable tbl = DataDictionary.SafeGet<Hashtable>("PlatformDatabase");
         // Reads the table that GetPlatformInformation stored in the dictionary, so this method
         // must run after that call.
         ILoMapping loMapping = tbl["LOMapping"] as ILoMapping;
         // Example: an LO mapping with spur avoidance selects the Extended phase-noise table;
         // without it the Normal table is used.
         config.PhaseNoiseOptionTable = loMapping.HasSpurAvoidance ? PNOMappingTable.Extended : PNOMappingTable.Normal;

         _waveformMeas = new VmaWaveformMeas(this, config);
         // The feature key is bound before AddMeasurement; every Add method in this region follows
         // the same order.
         _waveformMeas.ConstructRelationWithMac(appName);

         AddMeasurement(_waveformMeas);
      }

      /// <summary>
      /// Monitor spectrum uses the base configuration with no changes.
      /// </summary>
      private void AddMonitorSpectrum(string appName)
      {
         Xsa.Measurement.Core.IMeasConfig measConfig = CreateMeasConfig();

         _monitorSpecMeas = new VmaMonitorSpectrumMeas(this, measConfig);
         _monitorSpecMeas.ConstructRelationWithMac(appName);

         AddMeasurement(_monitorSpecMeas);
      }

      private void AddChannelPower(string appName)
      {
         Xsa.Measurement.Core.IMeasConfig measConfig = CreateMeasConfig();
         
         // Channel power uses the base configuration and is created in External measurement mode.
         _chpMeas = new VmaChpMeas(this, measConfig, MeasMode.External);
         _chpMeas.ConstructRelationWithMac(appName);

         AddMeasurement(_chpMeas);
      }

      private void AddObw(string appName)
      {
         Xsa.Measurement.Core.IMeasConfig measConfig = CreateMeasConfig();

         // OBW is built the same way as channel power: base configuration and External mode.
         _obwMeas = new VmaObwMeas(this, measConfig, MeasMode.External);
         _obwMeas.ConstructRelationWithMac(appName);

         AddMeasurement(_obwMeas);
      }

      private void AddPAvT(string appName)
      {
         MeasConfig measConfig = CreateIqMeasConfig();

         // PAvT is given both of its names together with the IQ configuration and External mode.
         _pavtMeas = new VmaWidebandObtPAvTMeas(
            "PAVT",
            "PAVTime",
            this, measConfig, MeasMode.External);
         _pavtMeas.ConstructRelationWithMac(appName);

         AddMeasurement(_pavtMeas);
      }

      private void AddCcdf(string appName)
      {
         MeasConfig measConfig = CreateIqMeasConfig();
         // CCDF also enables aux wideband support on top of the IQ configuration.
         measConfig.SupportAuxWB = true;

         _ccdfMeas = new VmaCcdfMeas(this, measConfig, MeasMode.External);
         _ccdfMeas.ConstructRelationWithMac(appName);

         AddMeasurement(_ccdfMeas);
      }

      private void AddAcpr(string appName)
      {
         Xsa.Measurement.Core.IMeasConfig measConfig = CreateMeasConfig();

         // ACPR uses the base configuration without IQ support; the trailing integer is passed
         // through to the measurement unchanged.
         _acpMeas = new VmaAcprMeas(this, measConfig, MeasMode.External, 12);
         _acpMeas.ConstructRelationWithMac(appName);

         AddMeasurement(_acpMeas);
      }

      private void AddSem(string appName)
      {
         Xsa.Measurement.Core.IMeasConfig measConfig = CreateMeasConfig();

         // SEM likewise uses the base configuration; its integer argument is passed through
         // unchanged.
         _semMeas = new VmaSemMeas(this, measConfig, MeasMode.External, 6);
         _semMeas.ConstructRelationWithMac(appName);

         AddMeasurement(_semMeas);
      }

      private void AddSpuriousEmission(string appName)
      {
         Xsa.Measurement.Core.IMeasConfig measConfig = CreateMeasConfig();

         _spurMeas = new VmaSpurMeas(this, measConfig, MeasMode.External);
         _spurMeas.ConstructRelationWithMac(appName);

         AddMeasurement(_spurMeas);
      }

      /// <summary>
      /// Add digital demodulation measurement to the application
      /// </summary>
      private void AddDigitalDemod(string appName)
      {
         // Every optional DDemod feature listed here is turned on except decode, which is turned
         // off.
         var measParams = new MeasParamsConfig()
         {
            IsUserDefinedFilterAvailable = true,
            IsMeasFiltersAvailable = true,
            IsSyncSearchAvailable = true,
            IsArbitrarySamplingAvailable = true,
            IsClientCodeWordAvailable = true,
            IsOffsetEvmLimitAvailable = true,
            IsFreqErrorLimitUnitAvailable = true,
            IsFreqErrorLimitInHzAvailable = true,
            IsFreqErrorLimitInPpmAvailable = true,
            IsClockErrorLimitUnitAvailable = true,
            IsClockErrorLimitInHzAvailable = true,
            IsClockErrorLimitInPpmAvailable = true,
            IsFreqDeviationOffsetLimitAvailable = true,
            IsLimitLineAvailable = true,
            IsDecodeAvailable = false
         };

         MeasConfig measConfig = CreateIqMeasConfig();
         measConfig.SupportAmpcor = true;
         measConfig.SupportMPAdapterAmpcor = true;

         // The name given here is the one SetMeasurementLicense later passes to GetMeasurement.
         _dDemodMeasurement = new DDemodMeasurement("DDEMod", this, measConfig, measParams, MeasMode.External);
         _dDemodMeasurement.ConstructRelationWithMac(appName);
         
         AddMeasurement(_dDemodMeasurement);
      }

      /// <summary>
      /// Add OFDM measurement to the application
      /// </summary>
      private void AddCustomOfdm(string appName)
      {
         MeasConfig measConfig = CreateIqMeasConfig();
         // OFDM enables aux wideband in addition to the IQ configuration, as CCDF does.
         measConfig.SupportAuxWB = true;
         measConfig.SupportAmpcor = true;
         measConfig.SupportMPAdapterAmpcor = true;

         _customOfdmMeasurement = new CustomOfdmMeasurement(
             "OFDM",
             this,
             measConfig);
         _customOfdmMeasurement.ConstructRelationWithMac(appName);
         
         AddMeasurement(_customOfdmMeasurement);
      }
      #endregion

      #region Platfrom Database 
      // Get information from platform database for licensing and Meas-specific parameters
      private void GetPlatformInformation()
      {
         // The system-wide platform table is the source; this mode works on its own copy.
         ISystemDataService saSystem = InstrumentServiceProvider.GetService<ISystemDataService>();
         Hashtable defaultplatformDictionary = saSystem.DataDictionary.SafeGet<Hashtable>("PlatformDatabase");

         // Clone the default plafrom table so it can be safely modified.
         _platformDatabase = (Hashtable)defaultplatformDictionary.Clone();
         
         // Initialize licensing for Logical License
         ILogicalLicenseHandler logHand = LicenseHandlerHelper.GetLicenseHandler();
         // License keys are written into the clone, so the system data service's table is left
         // unchanged.
         GetLicenseState();
         // From now on every license change for "VMA" is routed to OnVmaLicenseStateChanged.
         logHand.Subscribe("VMA", OnVmaLicenseStateChanged);      // M01071326 update logical license

         // Publishes the cloned table, license keys included, under the name AddWaveform and other
         // dictionary readers use.
         DataDictionary["PlatformDatabase"] = _platformDatabase;
      }

      /// <summary>
      /// Acts only when the arguments are LogicalLicenseChangedEventArgs; any other event argument
      /// type is ignored.
      /// </summary>
      private void OnVmaLicenseStateChanged(object sender, EventArgs e)
      {
         LogicalLicenseChangedEventArgs eventArgs = e as LogicalLicenseChangedEventArgs;
         if (eventArgs != null)
         {
            SetMeasurementLicense();
         }
      }

      /// <summary>
      /// When the license property cannot be read, both keys keep their previous values. On the
      /// first call they are simply absent, which callers treat as unlicensed.
      /// </summary>
      private void GetLicenseState()
      {
         ILicenseState<VmaType> vmaState;
         if (LicenseUtil.TryGetLicenseProperty("VMA", out vmaState, true))
         {
            _platformDatabase["IsDDemodEnabled"] =
                vmaState.IsLicensed(VmaType.DDemod);
            _platformDatabase["IsCustomOfdmEnabled"] =
                vmaState.IsLicensed(VmaType.CustomOfdm);
         }
      }

      /// <summary>
      /// Re-reads the license into the platform table, then handles DDemod and OFDM independently:
      /// a licensed measurement is enabled, an unlicensed one is removed.
      /// </summary>
      private void SetMeasurementLicense()
      {
         ILogicalLicenseHandler logHand = LicenseHandlerHelper.GetLicenseHandler();
         GetLicenseState();

         bool isDDemodLicensed = false;
         bool isCustomOfdmLicensed = false;
         // A null table or a missing key counts as unlicensed, so a failed license read on the
         // first call removes the measurement.
         if (_platformDatabase != null && _platformDatabase.ContainsKey("IsDDemodEnabled"))
         {
            isDDemodLicensed = (bool)_platformDatabase["IsDDemodEnabled"];
         }
         if (_platformDatabase != null && _platformDatabase.ContainsKey("IsCustomOfdmEnabled"))
         {
            isCustomOfdmLicensed = (bool)_platformDatabase["IsCustomOfdmEnabled"];
         }

         if (isDDemodLicensed == true)
         {
            // EnableMeasurements takes a list, so the single measurement is wrapped in a
            // one-element ArrayList.
            ArrayList m = new ArrayList();
            IMeasurement iMeas = GetMeasurement(_dDemodMeasurement.Name);
            m.Add(iMeas);
            EnableMeasurements(m);
         }
         else
         {
            IMeasurement iMeas = GetMeasurement(_dDemodMeasurement.Name);
            // The unlicensed measurement is taken out of the application; a later call with the
            // license set enables it again through the branch above.
            RemoveMeasurement(iMeas);
         }

         // Same decision as for DDemod, driven by the "IsCustomOfdmEnabled" key.
         if (isCustomOfdmLicensed == true)
         {
            ArrayList m = new ArrayList();
            IMeasurement iMeas = GetMeasurement(_customOfdmMeasurement.Name);
            m.Add(iMeas);
            EnableMeasurements(m);
         }
         else
         {
            IMeasurement iMeas = GetMeasurement(_customOfdmMeasurement.Name);
            RemoveMeasurement(iMeas);
         }
      }
      #endregion

      #region ParameterSharing
      /// <summary>
      /// Only 1 sharing table for the application
      /// </summary>
      private void ParameterSharing()
      {
         // Each entry maps a data dictionary parameter name to a SCPI path. StateSharing.Configure
         // at the end applies the whole table, so every entry must be added before that call.
         _sharingTable.Add("Center Frequency", new SharingInfo("[:SENSe]:FREQuency:CENTer"));
         _sharingTable.Add("Center Frequency Step", new SharingInfo("[:SENSe]:FREQuency:CENTer:STEP[:INCRement]"));
         _sharingTable.Add("Center Frequency Step State", new SharingInfo("[:SENSe]:FREQuency:CENTer:STEP:AUTO"));
         _sharingTable.Add("Video Trigger Level", new SharingInfo(":TRIGger[:SEQuence]:VIDeo:LEVel"));
         _sharingTable.Add("Video Trigger Slope", new SharingInfo(":TRIGger[:SEQuence]:VIDeo:SLOPe"));
         _sharingTable.Add("Video Trigger Delay", new SharingInfo(":TRIGger[:SEQuence]:VIDeo:DELay"));
         _sharingTable.Add("Video Trigger Delay State", new SharingInfo(":TRIGger[:SEQuence]:VIDeo:DELay:STATe"));
         _sharingTable.Add("Line Trigger Slope", new SharingInfo(":TRIGger[:SEQuence]:LINE:SLOPe"));
         _sharingTable.Add("Line Trigger Delay", new SharingInfo(":TRIGger[:SEQuence]:LINE:DELay"));
         _sharingTable.Add("Line Trigger Delay State", new SharingInfo(":TRIGger[:SEQuence]:LINE:DELay:STATe"));
         _sharingTable.Add("External Array Trigger Level", new SharingInfo(ScpiStrings.TrigSeqExtLev));
         _sharingTable.Add("External Array Trigger Slope", new SharingInfo(ScpiStrings.TrigSeqExtSlop));
         _sharingTable.Add("External Array Trigger Delay", new SharingInfo(ScpiStrings.TrigSeqExtDel));
         _sharingTable.Add("External Array Trigger Delay State", new SharingInfo(ScpiStrings.TrigSeqExtDelStat));
         _sharingTable.Add("External Array Trigger Zero Span Delay Comp", new SharingInfo(ScpiStrings.TrigSeqExtDelComp));

         //rf burst trigger parameters
         _sharingTable.Add("RFBurst Trigger Level Abs", new SharingInfo(":TRIGger[:SEQuence]:RFBurst:LEVel:ABSolute"));
         _sharingTable.Add("RFBurst Trigger Level Type", new SharingInfo(":TRIGger[:SEQuence]:RFBurst:LEVel:TYPE"));
         _sharingTable.Add("RFBurst Trigger Level Rel", new SharingInfo(":TRIGger[:SEQuence]:RFBurst:LEVel:RELative"));
         _sharingTable.Add("RFBurst Trigger Slope", new SharingInfo(":TRIGger[:SEQuence]:RFBurst:SLOPe"));
         _sharingTable.Add("RFBurst Trigger Delay", new SharingInfo(":TRIGger[:SEQuence]:RFBurst:DELay"));
         _sharingTable.Add("RFBurst Trigger Delay State", new SharingInfo(":TRIGger[:SEQuence]:RFBurst:DELay:STATe"));         
         _sharingTable.Add("RFBurst Trigger Freq Selectivity", new SharingInfo(":TRIGger[:SEQuence]:RFBurst:FSELectivity[:STATe]"));
         _sharingTable.Add("RFBurst Trigger Zero Span Delay Comp", new SharingInfo(":TRIGger[:SEQuence]:RFBurst:DELay:COMPensation"));

         // periodic timer 
         _sharingTable.Add("Periodic Timer Period", new SharingInfo(":TRIGger[:SEQuence]:FRAMe:PERiod"));
         // This is the only entry in the table built with the three-argument SharingInfo form.
         _sharingTable.Add("Periodic Timer Offset RUI", new SharingInfo(":TRIGger[:SEQuence]:FRAMe:ADJust", false, true));      // special case
         _sharingTable.Add("Periodic Timer Offset MUI", new SharingInfo(":TRIGger[:SEQuence]:FRAMe:OFFSet"));
         _sharingTable.Add("Periodic Timer Reset Offset Display", new SharingInfo(":TRIGger[:SEQuence]:FRAMe:OFFSet:DISPlay:RESet"));
         _sharingTable.Add("Periodic Timer Sync Source", new SharingInfo(":TRIGger[:SEQuence]:FRAMe:SYNC")); 

         // periodic timer Gate Frame Sync Holdoff
         _sharingTable.Add("GateFrameSyncHoldoff", new SharingInfo("TRIGger[:SEQuence]:FRAMe:SYNC:HOLDoff"));
         _sharingTable.Add("GateFrameSyncHoldoffState", new SharingInfo("TRIGger[:SEQuence]:FRAMe:SYNC:HOLDoff:STATe"));
         
         _sharingTable.Add("Periodic Timer Trigger Delay", new SharingInfo(":TRIGger[:SEQuence]:FRAMe:DELay"));
         _sharingTable.Add("Periodic Timer Trigger Delay State", new SharingInfo(":TRIGger[:SEQuence]:FRAMe:DELay:STATe"));
         _sharingTable.Add("Trigger Holdoff Type", new SharingInfo(ScpiStrings.TrigSeqHoldType)); 
         _sharingTable.Add("Automatic Trigger Time", new SharingInfo("TRIGger[:SEQuence]:ATRigger[:TIME]"));
         _sharingTable.Add("Automatic Trigger Time State", new SharingInfo(":TRIGger[:SEQuence]:ATRigger:STATe"));         
         _sharingTable.Add("Trigger Holdoff", new SharingInfo("TRIGger[:SEQuence]:HOLDoff"));
         _sharingTable.Add("Trigger Holdoff State", new SharingInfo(":TRIGger[:SEQuence]:HOLDoff:STATe"));
         //rf burst and pt parameters
         _sharingTable.Add("RFBurst Trigger Bandwidth", new SharingInfo(":TRIGger[:SEQuence]:RFBurst:PATH"));
         _sharingTable.Add("RFBurst Trigger Bandwidth Auto", new SharingInfo(":TRIGger[:SEQuence]:RFBurst:PATH:AUTO"));
         _sharingTable.Add("Period Timer RfBurst Trigger Bandwidth", new SharingInfo(":TRIGger[:SEQuence]:FRAMe:PATH"));
         _sharingTable.Add("Period Timer RfBurst Trigger Bandwidth Auto", new SharingInfo(":TRIGger[:SEQuence]:FRAMe:PATH:AUTO"));
         _sharingTable.Add("Protocol Event Delay", new SharingInfo(ScpiStrings.TrigSeqProtEvtDel));
         _sharingTable.Add("Protocol Event Delay State", new SharingInfo(ScpiStrings.TrigSeqProtEvtDelStat));
         _sharingTable.Add("Protocol ChanDetection Event Delay", new SharingInfo(ScpiStrings.TrigSeqProtChDetDel));
         _sharingTable.Add("Protocol ChanDetection Event Delay State", new SharingInfo(ScpiStrings.TrigSeqProtChDetDelStat));
         _sharingTable.Add("Protocol FrameAligned Event Delay", new SharingInfo(ScpiStrings.TrigSeqProtFrameDel));
         _sharingTable.Add("Protocol FrameAligned Event Delay State", new SharingInfo(ScpiStrings.TrigSeqProtFrameDelStat));
         // MTA and IX only parameters
         BackplaneTriggerParamSharing.AddSharingInfo(_sharingTable);

         // Attenuator entries get their SCPI path only when the attenuator is available; otherwise
         // string.Empty is passed. The preamp, preselector and ranging entries below follow the
         // same pattern.
         _sharingTable.Add("Mechanical Atten", new SharingInfo(IoUtils.AttenIsAvailable ? ScpiStrings.SensPowRfAtt : string.Empty));
         _sharingTable.Add("Mechanical Atten Auto", new SharingInfo(IoUtils.AttenIsAvailable ? ScpiStrings.SensPowRfAttAuto : string.Empty));
         _sharingTable.Add("Electrical Atten", new SharingInfo(IoUtils.AttenIsAvailable ? ScpiStrings.SensPowRfEatt : string.Empty));
         _sharingTable.Add("Electrical Atten State", new SharingInfo(IoUtils.AttenIsAvailable ? ScpiStrings.SensPowRfEattStat : string.Empty));
         // The list argument holding "WAV" is supplied only when IF I/O serves as RF I/O;
         // otherwise null is passed.
         _sharingTable.Add("Pre-Adjust Atten", new SharingInfo(ScpiStrings.SensPowRfRangOptAtt, 
                                                                                IoUtils.IsIfioAsRfio ? new List<string>() { "WAV" } : null));
         _sharingTable.Add("RF Input Range", new SharingInfo(IoUtils.AttenIsAvailable ? ScpiStrings.SensPowRfRangAuto : string.Empty));
         _sharingTable.Add("Mechanical Atten Step Size", new SharingInfo(IoUtils.AttenIsAvailable ? ScpiStrings.SensPowRfAttStep : string.Empty));
         _sharingTable.Add("Internal Preamp", new SharingInfo(IoUtils.InternalPreampAvailable ? ScpiStrings.SensPowRfGainStat : string.Empty));
         _sharingTable.Add("Internal Preamp Band", new SharingInfo(IoUtils.InternalPreampAvailable ? ScpiStrings.SensPowRfGainBand : string.Empty));
         _sharingTable.Add("Preselector Adjust", new SharingInfo(IoUtils.PreselScpiAvailable ? ScpiStrings.SensPowRfPadj : string.Empty));
         // This entry is always registered with an empty path, whatever the hardware.
         _sharingTable.Add("IsBandZero", new SharingInfo(string.Empty));

         // external mixer 
         _sharingTable.Add("RangeInDbm", new SharingInfo(IoUtils.RFInputPowerRangingAvailable ? ScpiStrings.SensPowRfRange : string.Empty));
         _sharingTable.Add("Mixer Level Offset", new SharingInfo(IoUtils.RFInputPowerRangingAvailable ? ScpiStrings.SensPowRfRangeMixOffset : string.Empty));

         //FrontEnd - N9063A - M9056A
         _sharingTable.Add("FrontEnd Gain", new SharingInfo(ScpiStrings.ServPowFeGain));
         _sharingTable.Add("FrontEnd Gain Mode", new SharingInfo(ScpiStrings.ServPowFeGainMode));

         /* 1604740 - Wideband RX Amplitude Accuracy
          * M9056A, M9405A Microwave Preselector Bypass is limited to OFDM mode only 
          */
         _sharingTable.Add("Microwave Path Control", new SharingInfo(IoUtils.PreselScpiAvailable ? "[:SENSe]:POWer[:RF]:MW:PATH" : string.Empty, new List<string>() { "OFDM" })); 
         // The preselector state path depends on preselector SCPI availability, like "Preselector
         // Adjust".
         _sharingTable.Add("Microwave Preselector Bypass BWC", new SharingInfo(IoUtils.PreselScpiAvailable ? "[:SENSe]:POWer[:RF]:MW:PRESelector[:STATe]" : string.Empty));

         //BBIQ specific params
         _sharingTable.Add("BBIQ Range Auto", new SharingInfo("[:SENSe]:VOLTage:IQ:RANGe:AUTO"));
         // The baseband IQ range and trigger entries below are registered unconditionally,
         // whatever the input hardware.
         _sharingTable.Add("BBIQ Range QSameAsI", new SharingInfo("[:SENSe]:VOLTage:IQ:MIRRored"));
         _sharingTable.Add("BBIQ I Range", new SharingInfo("[:SENSe]:VOLTage:IQ:I:RANGe:LEVel"));
         _sharingTable.Add("BBIQ Q Range", new SharingInfo("[:SENSe]:VOLTage:IQ:Q:RANGe:LEVel"));
         //BBIQ specific Trigger params
         _sharingTable.Add("BBIQ Mag Trigger Level", new SharingInfo(":TRIGger[:SEQuence]:IQMag:LEVel"));
         _sharingTable.Add("BBIQ Mag Trigger Slope", new SharingInfo(":TRIGger[:SEQuence]:IQMag:SLOPe"));
         _sharingTable.Add("BBIQ Mag Trigger Delay", new SharingInfo(":TRIGger[:SEQuence]:IQMag:DELay"));
         _sharingTable.Add("BBIQ Mag Trigger Delay State", new SharingInfo(":TRIGger[:SEQuence]:IQMag:DELay:STATe"));
         _sharingTable.Add("BBIQ I Trigger Level", new SharingInfo(":TRIGger[:SEQuence]:IDEMod:LEVel"));
         _sharingTable.Add("BBIQ I Trigger Slope", new SharingInfo(":TRIGger[:SEQuence]:IDEMod:SLOPe"));
         _sharingTable.Add("BBIQ I Trigger Delay", new SharingInfo(":TRIGger[:SEQuence]:IDEMod:DELay"));
         _sharingTable.Add("BBIQ I Trigger Delay State", new SharingInfo(":TRIGger[:SEQuence]:IDEMod:DELay:STATe"));
         _sharingTable.Add("BBIQ Q Trigger Level", new SharingInfo(":TRIGger[:SEQuence]:QDEMod:LEVel"));
         _sharingTable.Add("BBIQ Q Trigger Slope", new SharingInfo(":TRIGger[:SEQuence]:QDEMod:SLOPe"));
         _sharingTable.Add("BBIQ Q Trigger Delay", new SharingInfo(":TRIGger[:SEQuence]:QDEMod:DELay"));
         _sharingTable.Add("BBIQ Q Trigger Delay State", new SharingInfo(":TRIGger[:SEQuence]:QDEMod:DELay:STATe"));
         _sharingTable.Add("BBIQ I Input Trigger Level", new SharingInfo(":TRIGger[:SEQuence]:IINPut:LEVel"));
         _sharingTable.Add("BBIQ I Input Trigger Slope", new SharingInfo(":TRIGger[:SEQuence]:IINPut:SLOPe"));
         _sharingTable.Add("BBIQ I Input Trigger Delay", new SharingInfo(":TRIGger[:SEQuence]:IINPut:DELay"));
         _sharingTable.Add("BBIQ I Input Trigger Delay State", new SharingInfo(":TRIGger[:SEQuence]:IINPut:DELay:STATe"));
         _sharingTable.Add("BBIQ Q Input Trigger Level", new SharingInfo(":TRIGger[:SEQuence]:QINPut:LEVel"));
         _sharingTable.Add("BBIQ Q Input Trigger Slope", new SharingInfo(":TRIGger[:SEQuence]:QINPut:SLOPe"));
         _sharingTable.Add("BBIQ Q Input Trigger Delay", new SharingInfo(":TRIGger[:SEQuence]:QINPut:DELay"));
         _sharingTable.Add("BBIQ Q Input Trigger Delay State", new SharingInfo(":TRIGger[:SEQuence]:QINPut:DELay:STATe"));
         _sharingTable.Add("BBIQ Aux Mag Trigger Level", new SharingInfo(":TRIGger[:SEQuence]:AIQMag:LEVel"));
         _sharingTable.Add("BBIQ Aux Mag Trigger Slope", new SharingInfo(":TRIGger[:SEQuence]:AIQMag:SLOPe"));
         _sharingTable.Add("BBIQ Aux Mag Trigger Delay", new SharingInfo(":TRIGger[:SEQuence]:AIQMag:DELay"));
         _sharingTable.Add("BBIQ Aux Mag Trigger Delay State", new SharingInfo(":TRIGger[:SEQuence]:AIQMag:DELay:STATe"));
         _sharingTable.Add("BBIQ Aux Mag Trigger CF", new SharingInfo(":TRIGger[:SEQuence]:AIQMag:CENTer"));
         _sharingTable.Add("BBIQ Aux Mag Trigger BW", new SharingInfo(":TRIGger[:SEQuence]:AIQMag:BANDwidth"));


         // Helper classes append the internal trigger and gate entries before the table is
         // applied.
         InternalTriggerParamSharing.AddSharingInfo(_sharingTable);
         GateParamFactory.AddStateSharing(_sharingTable, true);

         // Applies the completed table to this application.
         StateSharing.Configure(this, _sharingTable);
      }
      #endregion // Parameter Sharing

      /// <summary>
      /// Runs once from Initialize. It wires the capture-buffer action, attaches the mechanical
      /// attenuator step providers, fixes the CF step default, and on IF-as-RF instruments sets the
      /// starting center frequency.
      /// </summary>
      private void InitializeDataObjectByMode()
      {
         // Add delegate
         _currentMeasToCaptureBuffer.CallbackDelegate = new DoCurrentMeasToCaptureBufferDelegate(DoCurrentMeasToCaptureBuffer);

         IRelativeAmplitudeParameter mechAttenStepSize =
             DDUtil.NullCheck(DataDictionary, "Mechanical Atten Step Size") as IRelativeAmplitudeParameter;

         IRelativeAmplitudeParameter mechAtten =
             DDUtil.NullCheck(DataDictionary, "Mechanical Atten") as IRelativeAmplitudeParameter;

         // The step, RPG and entry-quantization providers are all built from the same step-size
         // parameter.
         mechAtten.StepProvider = new MechAttenStepProvider(mechAttenStepSize);
         mechAtten.RpgProvider = new MechAttenRpgProvider(mechAttenStepSize);
         mechAtten.EntryQuantizer = new MechAttenQuantizationProvider(mechAttenStepSize);

         // use FrequencySetParameter to avoid WarningWarningInvalidDataValue message
         FrequencySetParameter CF = (FrequencySetParameter)DataDictionary["Center Frequency"];
         IFrequencyParameter FStep = DataDictionary.SafeGet<IFrequencyParameter>("Center Frequency Step");
         // The chained assignment sets DefaultValue to 5e6 first, then Value to the same number,
         // so the current state and a preset agree.
         FStep.Value = FStep.DefaultValue = 5e6;


         // M9010104 SeNePa Center Frequency Default Value
         if (IoUtils.IsIfioAsRfio)
         {
            // The initial center frequency is derived from this mode's platform table and then
            // applied as both default and value.
            double initFreq = FreqAdjUtilities.SetNcpObtInitCenterFreq(_platformDatabase);
            FreqAdjUtilities.InitializeDefaultAndValue(CF, initFreq, default(SignalInput));
         }

      }

      /// <summary>
      /// Action to do when the currently active measurement switches.
      /// Resets the limit fail state and enables the data source for IQ capture measurements.
      /// </summary>
      /// <param name="sender">not used</param>
      /// <param name="e">not used</param>
      private void MeasurementSwitched(object sender, EventArgs e)
      {
         // Reset to true on every switch, including the manual call at the end of Initialize.
         IBooleanParameter calcClimitsFail = DataDictionary.SafeGet<IBooleanParameter>("Calculate Climits Fail");
         calcClimitsFail.Value = true;

         IIQCaptureMeasurement iqMeas = CurrentMeasurement as IIQCaptureMeasurement;
         if (iqMeas != null)
         {
            // Only measurements that implement IIQCaptureMeasurement let the user choose a data
            // source.
            _dataSource.Enabled = true;
         }
         else
         {
            // Set the DataSource to UseInput
            _dataSource.Value = DataSourceSoapp.UseInput;
            // The value is set back to UseInput before disabling, so a disabled data source never
            // keeps a different selection.
            _dataSource.Enabled = false;
         }
      }

      #region IIQCaptureApplication
      /// <summary>
      /// Owned by the application: ReleaseCaptureBuffer disposes it and sets it to null, which
      /// UpdateStatusForCaptureBuffer then reports as invalid.
      /// </summary>
      public SingleArray CaptureBuffer { get; set; }

      // #3741
      public Hashtable IQDataTable { get; set; }

      /// <summary>
      /// Store raw data of the current measurement to Capture Buffer.
      /// </summary>
      public void DoCurrentMeasToCaptureBuffer()
      {
         // When the current measurement is not an IQ capture measurement, nothing is stored and
         // the valid flag keeps its old value.
         IIQCaptureMeasurement iqMeas = CurrentMeasurement as IIQCaptureMeasurement;

         if (iqMeas != null)
         {
            iqMeas.StoreRawdataToCaptureBuffer();

            // The flag is refreshed right after the store, so it reflects whatever the measurement
            // left in CaptureBuffer.
            UpdateStatusForCaptureBuffer();
         }

      }

      /// <summary>
      /// Update Capture Buffer status.
      /// </summary>
      public void UpdateStatusForCaptureBuffer()
      {
         // Example: a null buffer gives false, a zero-length buffer gives false, and a buffer of
         // 1024 elements gives true.
         _isCaptureBufferValid.Value = (CaptureBuffer != null && CaptureBuffer.Length > 0);
      }
      #endregion

      #region SCPI

      /// <summary>
      /// Base commands are added first, then the init/pause/resume commands, then the commands of
      /// the two calculation objects.
      /// </summary>
      protected override void AddScpi(ScpiTree theTree)
      {
         base.AddScpi(theTree);
         this.AddInitPauResCommands(theTree);
         this._calcClimitsFail.AddScpi(theTree);
         this._calcDataCompPeak.AddScpi(theTree);
      }
      #endregion

      public override void Preset(bool ieee)
      {
         // The license is applied after the base preset, so the DDemod and OFDM measurements match
         // the current license after every preset.
         base.Preset(ieee);

         SetMeasurementLicense();
      }

      /// <summary>
      /// Before the base start, only the preamp external gain is enabled; the MS and BTS gains and
      /// losses are disabled. Each lookup uses an as-cast, so a missing or differently typed entry
      /// is skipped.
      /// </summary>
      protected override void DoStart()
      {
         IRelativeAmplitudeParameter pre = DataDictionary["ExtGainPreampDb"] as IRelativeAmplitudeParameter;
         if (pre != null) { pre.Enabled = true; }

         IRelativeAmplitudeParameter ms = DataDictionary["ExtGainMsDb"] as IRelativeAmplitudeParameter;
         if (ms != null) { ms.Enabled = false; }

         IRelativeAmplitudeParameter bts = DataDictionary["ExtGainBtsDb"] as IRelativeAmplitudeParameter;
         if (bts != null) { bts.Enabled = false; }

         IRelativeAmplitudeParameter msLoss = DataDictionary["ExtGainMsLossDb"] as IRelativeAmplitudeParameter;
         if (msLoss != null) { msLoss.Enabled = false; }

         IRelativeAmplitudeParameter btsLoss = DataDictionary["ExtGainBtsLossDb"] as IRelativeAmplitudeParameter;
         if (btsLoss != null) { btsLoss.Enabled = false; }

         IEnumParameter extGain = DataDictionary["ExtGainEnum"] as IEnumParameter;
         // The dictionary's external gain enum and this mode's own selector are both set to Pre
         // before coupling.
         if (extGain != null) { extGain.Value = ExtGain.Pre; }

         this._extGainValueSelect.Value = ExtGain.Pre;

         // Coupling runs after the gain values are set, so it works from the Pre selection.
         this.CoupleParameters();

         // Amplitude correction is switched on before the base start; DoStop switches it off
         // again.
         SetAmplitudeCorrectionStates(true);

         base.DoStart();
      }

      protected override void DoStop()
      {
         // Corrections are turned off before the base stop, the reverse of the order used in
         // DoStart.
         SetAmplitudeCorrectionStates(false);

         base.DoStop();
      }

      /// <inheritdoc/>
      public override void ReleaseResources()
      {
         // The capture buffer is released before the base class releases its own resources.
         ReleaseCaptureBuffer();
         base.ReleaseResources();
      }

      /// <summary>
      /// Release DMA memory.
      /// </summary>
      private void ReleaseCaptureBuffer()
      {
         // The null check together with the null assignment lets this method be called from both
         // ReleaseResources and Dispose without disposing the buffer twice.
         if (CaptureBuffer != null)
         {
            CaptureBuffer.Dispose();
            CaptureBuffer = null;
         }
      }

      /// <summary>
      /// The Dispose method
      /// </summary>
      /// <param name="disposing"></param>
      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            // The handler is removed only on a disposing call; the capture buffer below is
            // released on both paths.
            MeasurementSwappedEvent -= MeasurementSwitched;
         }

         ReleaseCaptureBuffer();

         base.Dispose(disposing);
      }

      /// <summary>
      /// Its signature matches DoCurrentMeasToCaptureBuffer, which InitializeDataObjectByMode
      /// assigns as the immediate action's callback.
      /// </summary>
      public delegate void DoCurrentMeasToCaptureBufferDelegate();
   }
}
