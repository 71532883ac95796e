/*
 * Exercises VmaApplication through small helpers: Load sets the product family and initializes a
 * fresh application, Get reads named entries from its data dictionary, and Capture feeds samples
 * to the current measurement and then runs the capture action. The product family, the IoUtils
 * hardware flags and the system platform table are process-wide static state, so tests run one at
 * a time. A test that changes a hardware flag restores it in a finally block. Edits to the system
 * platform table are not undone, so later loads in the same run see them.
 */
using System;
using System.Collections;
using System.Linq;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.NativeMemory.Arrays;
using Keysight.SA.Data;
using Agilent.SA.Instrument.Shared.Eio;
using Agilent.SA.LicenseHandlerInterfaces;
using Agilent.SA.LogicalLicenseInterfaces;
using Agilent.SA.Measurements;
using Agilent.SA.Measurements.Waveform;
using Agilent.SA.PlatformDatabase;
using Agilent.SA.Types;
using Agilent.Sa.System;
using Agilent.SA.Vma;
using Xunit;

// The host's hardware facts are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Agilent.SA.Vma.Tests
{
   public class VmaApplicationTests
   {
      /// <summary>
      /// The family is assigned before the application is built and initialized, so the load runs
      /// under it. A null measName leaves the family's default measurement current, for example MON
      /// for Other and CHP for MeasRX in the theory below.
      /// </summary>
      private static VmaApplication Load(ProductFamilyEnum family, string measName = null)
      {
         LicenseUtil.InstrumentProductFamily = family;
         VmaApplication app = new VmaApplication();
         app.Initialize(null, measName);
         return app;
      }

      /// <summary>
      /// Reads a mode entry by its exact name from the application's data dictionary, cast to the
      /// parameter or action type the test expects.
      /// </summary>
      private static T Get<T>(VmaApplication app, string name)
      {
         return app.DataDictionary.SafeGet<T>(name);
      }

      /// <summary>
      /// Hands the samples to the current measurement's acquisition and runs the capture action.
      /// </summary>
      private static void Capture(VmaApplication app, params float[] samples)
      {
         ((MeasurementBase)app.CurrentMeasurement).Samples = samples;
         // The action reads the samples set just above, so they must be assigned first. The tests
         // show it stores them only when the current measurement is PAVT.
         Get<ImmediateAction>(app, "Current Meas To Capture Buffer").Invoke();
      }

      /// <summary>
      /// The single system data service is created once per process, so values written into this
      /// table persist for every later load in the run.
      /// </summary>
      private static Hashtable SystemPlatformTable()
      {
         return InstrumentServiceProvider.GetService<ISystemDataService>().DataDictionary.SafeGet<Hashtable>("PlatformDatabase");
      }

      private static string Names(VmaApplication app)
      {
         // Joins the offered names with spaces in their offered order, so the theory's string
         // comparison also checks order.
         return string.Join(" ", app.AvailableMeasurements.Select(m => m.Name));
      }

      /// <summary>
      /// Each row gives a family, an optional measurement to select at load, the measurements
      /// offered in order and the one left current. Among these rows only WidebandVector adds PAVT
      /// and only Other adds SEM and SPUR.
      /// </summary>
      [Theory]
      [InlineData(ProductFamilyEnum.Other, null, "CHP WAV MON OBW CCDF ACP SEM SPUR", "MON")]
      [InlineData(ProductFamilyEnum.MeasRX, null, "CHP WAV MON OBW CCDF ACP", "CHP")]
      [InlineData(ProductFamilyEnum.WidebandVector, "OBW", "CHP WAV MON OBW CCDF ACP PAVT", "OBW")]
      public void LoadOffersTheFamilysMeasurements(ProductFamilyEnum family, string measName, string names, string current)
      {
         VmaApplication app = Load(family, measName);

         Assert.Equal(names, Names(app));
         Assert.Equal(current, app.CurrentMeasurement.Name);
         // The current measurement carries the mode's feature key, and the step and attenuation
         // defaults do not vary across these families.
         Assert.Equal("VMA.1.0", ((MeasurementBase)app.CurrentMeasurement).FeatureKey);
         Assert.Equal(5e6, Get<IFrequencyParameter>(app, "Center Frequency Step").Value);
         Assert.True(Get<IBooleanParameter>(app, "Electrical Atten State").Value);
      }

      [Fact]
      public void SwitchResetsLimitFailAndEnablesDataSourceOnlyForIqCapture()
      {
         VmaApplication app = Load(ProductFamilyEnum.WidebandVector);
         IEnumParameter dataSource = Get<IEnumParameter>(app, "Data Source");
         // Cleared first, so the assertion after switching proves that the switch itself sets it
         // back to true.
         Get<IBooleanParameter>(app, "Calculate Climits Fail").Value = false;

         app.SelectMeasurement("PAVT");
         Assert.True(Get<IBooleanParameter>(app, "Calculate Climits Fail").Value);
         Assert.True(dataSource.Enabled);

         // CaptureBuffer is left selected before switching, to show that moving to a non-IQ
         // measurement resets the source to UseInput and also disables it.
         dataSource.Value = DataSourceSoapp.CaptureBuffer;
         app.SelectMeasurement("CHP");
         Assert.Equal(DataSourceSoapp.UseInput, dataSource.Value);
         Assert.False(dataSource.Enabled);
      }

      [Fact]
      public void CaptureStoresIqSamplesAndFlagsTheBuffer()
      {
         VmaApplication app = Load(ProductFamilyEnum.WidebandVector, "PAVT");
         IBooleanParameter valid = Get<IBooleanParameter>(app, "Capture Buffer Valid");

         // Three samples give a buffer length of 3 and mark it valid. An empty capture then yields
         // length 0 and clears the flag.
         Capture(app, 0.5f, -2f, 1.5f);
         Assert.Equal(3, app.CaptureBuffer.Length);
         Assert.True(valid.Value);

         Capture(app);
         Assert.Equal(0, app.CaptureBuffer.Length);
         Assert.False(valid.Value);

         // Holding the reference shows that a capture under CHP leaves the buffer object as it was
         // and the flag cleared.
         SingleArray buffer = app.CaptureBuffer;
         app.SelectMeasurement("CHP");
         Capture(app, 4f);
         Assert.Same(buffer, app.CaptureBuffer);
         Assert.False(valid.Value);
      }

      [Fact]
      public void LicenceNoticeReadsTheLicenceAgainAndOtherEventsAreIgnored()
      {
         VmaApplication app = Load(ProductFamilyEnum.Other);
         Hashtable modeTable = Get<Hashtable>(app, "PlatformDatabase");
         ILogicalLicenseHandler handler = LicenseHandlerHelper.GetLicenseHandler();
         modeTable["IsDDemodEnabled"] = true;

         // A notice whose arguments are not a licence-change event leaves the mode table alone, so
         // the true written above survives.
         handler.RaiseNotice("VMA", EventArgs.Empty);
         Assert.True((bool)modeTable["IsDDemodEnabled"]);

         // A licence-change notice reads the licence again, which is off here. The flag drops to
         // false and neither DDEMod nor OFDM is offered.
         handler.RaiseNotice("VMA", new LogicalLicenseChangedEventArgs());
         Assert.False((bool)modeTable["IsDDemodEnabled"]);
         Assert.DoesNotContain(app.AvailableMeasurements, m => m.Name == "DDEMod" || m.Name == "OFDM");
      }

      [Fact]
      public void ScpiCommandsAnswer()
      {
         VmaApplication app = Load(ProductFamilyEnum.WidebandVector, "PAVT");
         ScpiTree tree = new ScpiTree();
         app.BuildScpi(tree);

         tree.Execute(":INITiate:PAUSe");
         Assert.True(app.Paused);
         tree.Execute(":INITiate:RESume");
         Assert.False(app.Paused);

         Assert.Equal("1", tree.Execute(":CALCulate:CLIMits:FAIL?"));
         Get<IBooleanParameter>(app, "Calculate Climits Fail").Value = false;
         Assert.Equal("0", tree.Execute(":CALCulate:CLIMits:FAIL?"));

         ((MeasurementBase)app.CurrentMeasurement).Samples = new[] { 0.5f, -2f, 1.5f };
         // PEAK takes the largest magnitude: of 0.5, -2 and 1.5 it answers 2, not the signed
         // maximum 1.5.
         Assert.Equal("2", tree.Execute(":CALCulate:DATA:COMPress? PEAK"));
      }

      [Fact]
      public void PresetRestoresTheModesDefaults()
      {
         VmaApplication app = Load(ProductFamilyEnum.Other);
         Get<IBooleanParameter>(app, "Electrical Atten State").Value = false;
         Get<IFrequencyParameter>(app, "Center Frequency Step").Value = 1e3;

         // Preset with false is expected to return both changed values to the defaults checked at
         // load.
         app.Preset(false);

         Assert.True(Get<IBooleanParameter>(app, "Electrical Atten State").Value);
         Assert.Equal(5e6, Get<IFrequencyParameter>(app, "Center Frequency Step").Value);
      }

      [Fact]
      public void StartSelectsPreampGainAndAmplitudeCorrectionUntilStop()
      {
         VmaApplication app = Load(ProductFamilyEnum.Other);
         // The preamp gain is disabled and both selectors are set to non-Pre values first, so the
         // asserts show that Start itself chooses the preamp path.
         Get<IRelativeAmplitudeParameter>(app, "ExtGainPreampDb").Enabled = false;
         Get<IEnumParameter>(app, "ExtGainEnum").Value = ExtGain.Ms;
         Get<IEnumParameter>(app, "Ext Gain Value Select").Value = ExtGain.Bts;

         app.Start();

         Assert.True(Get<IRelativeAmplitudeParameter>(app, "ExtGainPreampDb").Enabled);
         foreach (string gain in new[] { "ExtGainMsDb", "ExtGainBtsDb", "ExtGainMsLossDb", "ExtGainBtsLossDb" })
         {
            Assert.False(Get<IRelativeAmplitudeParameter>(app, gain).Enabled);
         }
         Assert.Equal(ExtGain.Pre, Get<IEnumParameter>(app, "ExtGainEnum").Value);
         Assert.Equal(ExtGain.Pre, Get<IEnumParameter>(app, "Ext Gain Value Select").Value);
         Assert.True(app.AmplitudeCorrectionOn);

         // Amplitude correction is on only between Start and Stop.
         app.Stop();
         Assert.False(app.AmplitudeCorrectionOn);
      }

      [Fact]
      public void ReleaseAndDisposeFreeTheBufferAndDetachTheMode()
      {
         VmaApplication app = Load(ProductFamilyEnum.WidebandVector, "PAVT");
         Capture(app, 1f);
         SingleArray buffer = app.CaptureBuffer;

         // Release drops the buffer and disposes it, which the held reference shows as length 0.
         app.ReleaseResources();
         Assert.Null(app.CaptureBuffer);
         Assert.Equal(0, buffer.Length);

         Capture(app, 1f);
         app.Dispose();
         Assert.Null(app.CaptureBuffer);

         // After Dispose the mode no longer reacts to a switch: the false written here survives,
         // whereas before Dispose a switch set it back to true.
         Get<IBooleanParameter>(app, "Calculate Climits Fail").Value = false;
         app.SelectMeasurement("CHP");
         Assert.False(Get<IBooleanParameter>(app, "Calculate Climits Fail").Value);
      }

      [Fact]
      public void IfAsRfHardwareTakesTheCenterFrequencyFromThePlatformTable()
      {
         // Set before Load so that initialization reads it. The IoUtils flag below is static, so
         // it is restored in finally.
         SystemPlatformTable()["InitCenterFrequency"] = 2.5e9;
         IoUtils.IsIfioAsRfio = true;
         try
         {
            IFrequencyParameter centerFrequency = Get<IFrequencyParameter>(Load(ProductFamilyEnum.Other), "Center Frequency");
            Assert.Equal(2.5e9, centerFrequency.DefaultValue);
            Assert.Equal(2.5e9, centerFrequency.Value);
         }
         finally
         {
            IoUtils.IsIfioAsRfio = false;
         }
      }

      [Theory]
      [InlineData(true, PNOMappingTable.Extended)]
      [InlineData(false, PNOMappingTable.Normal)]
      public void MeasurementConfigsFollowInputAndLicence(bool spurAvoidance, PNOMappingTable table)
      {
         // Replacing the LO entry before Load decides whether WAV gets the extended phase-noise
         // table. The entry stays replaced for later tests.
         SystemPlatformTable()["LOMapping"] = new LoMapping { HasSpurAvoidance = spurAvoidance };
         VmaApplication app = Load(ProductFamilyEnum.Other);
         MeasConfig Config(string name) => (MeasConfig)((MeasurementBase)app.GetMeasurement(name)).Config;

         Assert.Equal(table, ((WaveformMeasConfig)Config("WAV")).PhaseNoiseOptionTable);
         Assert.True(Config("CCDF").SupportBBIQ && Config("DDEMod").SupportBBIQ && Config("OFDM").SupportBBIQ);
         Assert.False(Config("MON").SupportBBIQ);
         // The licence store refuses external mixing, so none of these configs supports it.
         Assert.DoesNotContain(new[] { "MON", "WAV", "CCDF", "DDEMod" }, name => Config(name).SupportExternalMixing);
      }

      [Fact]
      public void SelectingUnlicensedDDemodAtLoadEndsOnTheDefault()
      {
         // DDEMod is not licensed here, so the request at load falls back to the family default,
         // MON.
         VmaApplication app = Load(ProductFamilyEnum.Other, "DDEMod");

         Assert.Equal("MON", app.CurrentMeasurement.Name);
         Assert.DoesNotContain(app.AvailableMeasurements, m => m.Name == "DDEMod");
      }
   }
}
