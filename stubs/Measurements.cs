// Stand-in for the instrument's measurement libraries: the measurement classes a mode creates, their
// configurations, the shared parameter factories and SCPI commands. A measurement keeps what it is
// given and the samples of its last acquisition, which the hardware would fill and a caller sets here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.NativeMemory.Arrays;
using Keysight.SA.Data;
using Agilent.SA.Application;
using Agilent.SA.FrameworkCore;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements;
using Agilent.SA.Types;
using Xsa.Measurement.Core;

namespace Xsa.Measurement.Core
{
   public interface IMeasConfig
   {
   }

   public enum MeasMode
   {
      External
   }
}

namespace Agilent.SA.Measurements
{
   /// <summary>
   /// What a measurement supports.
   /// </summary>
   public class MeasConfig : IMeasConfig
   {
      public bool Support_RF2_Input_75ohm { get; set; }
      public bool SupportAmpcor { get; set; }
      public bool SupportMPAdapterAmpcor { get; set; }
      public bool SupportExternalMixing { get; set; }
      public bool SupportBBIQ { get; set; }
      public bool SupportAuxWB { get; set; }
   }

   /// <summary>
   /// A measurement of an application: its name, application, configuration, mode, the feature
   /// key it is tied to, and the samples of its last acquisition.
   /// </summary>
   public class MeasurementBase : IMeasurement
   {
      public MeasurementBase(string name, ApplicationBase application, IMeasConfig config, MeasMode mode)
      {
         Name = name;
         Application = application;
         Config = config;
         Mode = mode;
      }

      public string Name { get; }
      public ApplicationBase Application { get; }
      public IMeasConfig Config { get; }
      public MeasMode Mode { get; }
      public string FeatureKey { get; private set; }
      public float[] Samples { get; set; } = new float[0];

      public void ConstructRelationWithMac(string featureKeyName)
      {
         FeatureKey = featureKeyName;
      }
   }

   /// <summary>
   /// An application that holds a capture buffer of IQ data.
   /// </summary>
   public interface IIQCaptureApplication
   {
      SingleArray CaptureBuffer { get; set; }
      Hashtable IQDataTable { get; set; }
      void DoCurrentMeasToCaptureBuffer();
      void UpdateStatusForCaptureBuffer();
   }

   /// <summary>
   /// A measurement whose raw data can be stored into its application's capture buffer.
   /// </summary>
   public interface IIQCaptureMeasurement
   {
      void StoreRawdataToCaptureBuffer();
   }

   public static class InstrumentMetaModeParams
   {
   }

   /// <summary>
   /// Creates the mode, trigger and input parameters that every mode shares.
   /// </summary>
   public class ModeTriggerParamFactory : StateFactory
   {
      public ModeTriggerParamFactory(DataDictionary dataDictionary, ScpiExtender scpiExtender) : base(dataDictionary)
      {
      }

      public override void Create()
      {
         _dataDictionary["Center Frequency"] = new FrequencySetParameter(1e9);
         _dataDictionary["Center Frequency Step"] = new FrequencySetParameter(1e6);
         _dataDictionary["Mechanical Atten"] = new RelativeAmplitudeParameter(10);
         _dataDictionary["Mechanical Atten Step Size"] = new RelativeAmplitudeParameter(2);
         _dataDictionary["Electrical Atten State"] = new BooleanParameter(false);
         _dataDictionary["Pre-Adjust Atten"] = new EnumParameter(null);
         foreach (string gain in new[] { "ExtGainPreampDb", "ExtGainMsDb", "ExtGainBtsDb", "ExtGainMsLossDb", "ExtGainBtsLossDb" })
         {
            _dataDictionary[gain] = new RelativeAmplitudeParameter(0);
         }
         _dataDictionary["ExtGainEnum"] = new EnumParameter(ExtGain.Pre);
      }
   }

   public class NoiseReducParamEvents
   {
      public NoiseReducParamEvents(DataDictionary dataDictionary, EventsManager eventsManager)
      {
      }
   }

   public class CommonPreselectorCenter
   {
   }

   /// <summary>
   /// Steps the mechanical attenuation by its step size parameter.
   /// </summary>
   public class MechAttenStepProvider
   {
      public MechAttenStepProvider(IRelativeAmplitudeParameter stepSize)
      {
         StepSize = stepSize;
      }

      public IRelativeAmplitudeParameter StepSize { get; }
   }

   /// <summary>
   /// Turns the knob on the mechanical attenuation by its step size parameter.
   /// </summary>
   public class MechAttenRpgProvider : MechAttenStepProvider
   {
      public MechAttenRpgProvider(IRelativeAmplitudeParameter stepSize) : base(stepSize)
      {
      }
   }

   /// <summary>
   /// Quantizes a typed mechanical attenuation to its step size parameter.
   /// </summary>
   public class MechAttenQuantizationProvider : MechAttenStepProvider
   {
      public MechAttenQuantizationProvider(IRelativeAmplitudeParameter stepSize) : base(stepSize)
      {
      }
   }

   /// <summary>
   /// The "Calculate Climits Fail" flag and its query.
   /// </summary>
   public class CalcClimitsFail
   {
      private readonly IBooleanParameter _fail = new BooleanParameter(false);

      public CalcClimitsFail(DataDictionary dataDictionary)
      {
         dataDictionary["Calculate Climits Fail"] = _fail;
      }

      public void AddScpi(ScpiTree theTree)
      {
         theTree.Add(":CALCulate:CLIMits:FAIL?", argument => _fail.Value ? "1" : "0");
      }
   }

   /// <summary>
   /// The peak of the current measurement's samples, as a compressed data query.
   /// </summary>
   public class CalcDataCompPeak
   {
      private readonly ApplicationBase _app;

      public CalcDataCompPeak(ApplicationBase app)
      {
         _app = app;
      }

      public void AddScpi(ScpiTree theTree)
      {
         theTree.Add(":CALCulate:DATA:COMPress?", argument =>
         {
            if (!argument.Equals("PEAK", StringComparison.OrdinalIgnoreCase))
            {
               throw new NotSupportedException(argument);
            }
            float[] samples = ((MeasurementBase)_app.CurrentMeasurement).Samples;
            return samples.Select(Math.Abs).DefaultIfEmpty().Max().ToString(CultureInfo.InvariantCulture);
         });
      }
   }

   public static class ScpiStrings
   {
      public const string TrigSeqExtLev = ":TRIGger[:SEQuence]:EXTernal:LEVel";
      public const string TrigSeqExtSlop = ":TRIGger[:SEQuence]:EXTernal:SLOPe";
      public const string TrigSeqExtDel = ":TRIGger[:SEQuence]:EXTernal:DELay";
      public const string TrigSeqExtDelStat = ":TRIGger[:SEQuence]:EXTernal:DELay:STATe";
      public const string TrigSeqExtDelComp = ":TRIGger[:SEQuence]:EXTernal:DELay:COMPensation";
      public const string TrigSeqHoldType = ":TRIGger[:SEQuence]:HOLDoff:TYPE";
      public const string TrigSeqProtEvtDel = ":TRIGger[:SEQuence]:PROTocol:EVENt:DELay";
      public const string TrigSeqProtEvtDelStat = ":TRIGger[:SEQuence]:PROTocol:EVENt:DELay:STATe";
      public const string TrigSeqProtChDetDel = ":TRIGger[:SEQuence]:PROTocol:CHDetection:DELay";
      public const string TrigSeqProtChDetDelStat = ":TRIGger[:SEQuence]:PROTocol:CHDetection:DELay:STATe";
      public const string TrigSeqProtFrameDel = ":TRIGger[:SEQuence]:PROTocol:FRAMe:DELay";
      public const string TrigSeqProtFrameDelStat = ":TRIGger[:SEQuence]:PROTocol:FRAMe:DELay:STATe";
      public const string SensPowRfAtt = "[:SENSe]:POWer[:RF]:ATTenuation";
      public const string SensPowRfAttAuto = "[:SENSe]:POWer[:RF]:ATTenuation:AUTO";
      public const string SensPowRfAttStep = "[:SENSe]:POWer[:RF]:ATTenuation:STEP[:INCRement]";
      public const string SensPowRfEatt = "[:SENSe]:POWer[:RF]:EATTenuation";
      public const string SensPowRfEattStat = "[:SENSe]:POWer[:RF]:EATTenuation:STATe";
      public const string SensPowRfRangOptAtt = "[:SENSe]:POWer[:RF]:RANGe:OPTimize:ATTenuation";
      public const string SensPowRfRangAuto = "[:SENSe]:POWer[:RF]:RANGe:AUTO";
      public const string SensPowRfRange = "[:SENSe]:POWer[:RF]:RANGe";
      public const string SensPowRfRangeMixOffset = "[:SENSe]:POWer[:RF]:RANGe:MIXer:OFFSet";
      public const string SensPowRfGainStat = "[:SENSe]:POWer[:RF]:GAIN[:STATe]";
      public const string SensPowRfGainBand = "[:SENSe]:POWer[:RF]:GAIN:BAND";
      public const string SensPowRfPadj = "[:SENSe]:POWer[:RF]:PADJust";
      public const string ServPowFeGain = ":SERVice:POWer:FE:GAIN";
      public const string ServPowFeGainMode = ":SERVice:POWer:FE:GAIN:MODE";
   }

   public static class BackplaneTriggerParamSharing
   {
      public static void AddSharingInfo(Dictionary<string, SharingInfo> sharingTable)
      {
      }
   }

   public static class InternalTriggerParamSharing
   {
      public static void AddSharingInfo(Dictionary<string, SharingInfo> sharingTable)
      {
      }
   }

   public static class GateParamFactory
   {
      public static void AddStateSharing(Dictionary<string, SharingInfo> sharingTable, bool addGateSource)
      {
      }
   }
}

namespace Agilent.SA.Measurements.MonitorSpectrum
{
   public class VmaMonitorSpectrumMeas : MeasurementBase
   {
      public VmaMonitorSpectrumMeas(ApplicationBase app, IMeasConfig config) : base("MON", app, config, default)
      {
      }
   }
}

namespace Agilent.SA.Measurements.ChannelPower
{
   public class VmaChpMeas : MeasurementBase
   {
      public VmaChpMeas(ApplicationBase app, IMeasConfig config, MeasMode mode) : base("CHP", app, config, mode)
      {
      }
   }
}

namespace Agilent.SA.Measurements.OccupiedBW
{
   public class VmaObwMeas : MeasurementBase
   {
      public VmaObwMeas(ApplicationBase app, IMeasConfig config, MeasMode mode) : base("OBW", app, config, mode)
      {
      }
   }
}

namespace Agilent.SA.Measurements.Ccdf
{
   public class VmaCcdfMeas : MeasurementBase
   {
      public VmaCcdfMeas(ApplicationBase app, IMeasConfig config, MeasMode mode) : base("CCDF", app, config, mode)
      {
      }
   }
}

namespace Agilent.SA.Measurements.Acpr
{
   public class VmaAcprMeas : MeasurementBase
   {
      public VmaAcprMeas(ApplicationBase app, IMeasConfig config, MeasMode mode, int offsetCount) : base("ACP", app, config, mode)
      {
         OffsetCount = offsetCount;
      }

      public int OffsetCount { get; }
   }
}

namespace Agilent.SA.Measurements.Sem
{
   public class VmaSemMeas : MeasurementBase
   {
      public VmaSemMeas(ApplicationBase app, IMeasConfig config, MeasMode mode, int offsetCount) : base("SEM", app, config, mode)
      {
         OffsetCount = offsetCount;
      }

      public int OffsetCount { get; }
   }
}

namespace Agilent.SA.Measurements.SpuriousEmission
{
   public class VmaSpurMeas : MeasurementBase
   {
      public VmaSpurMeas(ApplicationBase app, IMeasConfig config, MeasMode mode) : base("SPUR", app, config, mode)
      {
      }
   }
}

namespace Agilent.SA.Measurements.Waveform
{
   public enum PNOMappingTable
   {
      Normal,
      Extended
   }

   /// <summary>
   /// What the waveform measurement supports and uses.
   /// </summary>
   public class WaveformMeasConfig : MeasConfig
   {
      public bool UseAutoIFType { get; set; }
      public bool UseExtGainBtsMs { get; set; }
      public bool UseCFStep { get; set; }
      public bool SupportFastCapture { get; set; }
      public PNOMappingTable PhaseNoiseOptionTable { get; set; }
   }

   public class VmaWaveformMeas : MeasurementBase
   {
      public VmaWaveformMeas(ApplicationBase app, WaveformMeasConfig config) : base("WAV", app, config, default)
      {
      }
   }
}

namespace Agilent.SA.Measurements.DDemod
{
   /// <summary>
   /// Which parameters the digital demodulation measurement offers.
   /// </summary>
   public class MeasParamsConfig
   {
      public bool IsUserDefinedFilterAvailable { get; set; }
      public bool IsMeasFiltersAvailable { get; set; }
      public bool IsSyncSearchAvailable { get; set; }
      public bool IsArbitrarySamplingAvailable { get; set; }
      public bool IsClientCodeWordAvailable { get; set; }
      public bool IsOffsetEvmLimitAvailable { get; set; }
      public bool IsFreqErrorLimitUnitAvailable { get; set; }
      public bool IsFreqErrorLimitInHzAvailable { get; set; }
      public bool IsFreqErrorLimitInPpmAvailable { get; set; }
      public bool IsClockErrorLimitUnitAvailable { get; set; }
      public bool IsClockErrorLimitInHzAvailable { get; set; }
      public bool IsClockErrorLimitInPpmAvailable { get; set; }
      public bool IsFreqDeviationOffsetLimitAvailable { get; set; }
      public bool IsLimitLineAvailable { get; set; }
      public bool IsDecodeAvailable { get; set; }
   }

   public class DDemodMeasurement : MeasurementBase
   {
      public DDemodMeasurement(string name, ApplicationBase app, MeasConfig config, MeasParamsConfig measParams, MeasMode mode)
         : base(name, app, config, mode)
      {
         MeasParams = measParams;
      }

      public MeasParamsConfig MeasParams { get; }
   }
}

namespace Agilent.SA.Measurements.CustomOfdm
{
   public class CustomOfdmMeasurement : MeasurementBase
   {
      public CustomOfdmMeasurement(string name, ApplicationBase app, MeasConfig config) : base(name, app, config, default)
      {
      }
   }
}

namespace Keysight.SA.Measurements.PAvT
{
   /// <summary>
   /// Power against time on wideband vector instruments; it can hand its samples to the
   /// application's capture buffer.
   /// </summary>
   public class VmaWidebandObtPAvTMeas : MeasurementBase, IIQCaptureMeasurement
   {
      public VmaWidebandObtPAvTMeas(string name, string longName, ApplicationBase app, MeasConfig config, MeasMode mode)
         : base(name, app, config, mode)
      {
         LongName = longName;
      }

      public string LongName { get; }

      /// <summary>
      /// Replaces the application's capture buffer, disposing the old one, with these samples.
      /// </summary>
      public void StoreRawdataToCaptureBuffer()
      {
         IIQCaptureApplication app = (IIQCaptureApplication)Application;
         app.CaptureBuffer?.Dispose();
         app.CaptureBuffer = new SingleArray(Samples);
      }
   }
}
