// Plays the instrument framework's part: loads the Vector Modulation Analyzer mode and drives each
// of its jobs once, printing what the mode holds after each.
using System;
using System.Globalization;
using System.Linq;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;
using Agilent.SA.LicenseHandlerInterfaces;
using Agilent.SA.LogicalLicenseInterfaces;
using Agilent.SA.Measurements;
using Agilent.SA.Vma;

namespace Agilent.SA.Vma.Example
{
   public static class Program
   {
      /// <summary>
      /// Arguments: the product family, the measurement to select at load, and the samples that
      /// the IQ capture measurement's acquisition holds.
      /// </summary>
      public static void Main(string[] args)
      {
         // The first argument must name a ProductFamilyEnum member exactly, since Enum.Parse<T>
         // with no ignoreCase argument is case-sensitive; a missing or unknown name throws before
         // the mode is created.
         LicenseUtil.InstrumentProductFamily = Enum.Parse<ProductFamilyEnum>(args[0]);
         // When only the family is given, null is passed on as the measurement to select at load.
         string measName = args.Length > 1 ? args[1] : null;
         // Every argument after the second is parsed with the invariant culture, so 0.5 reads the
         // same under any locale; a token that is not a number throws FormatException.
         float[] samples = args.Skip(2).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();

         VmaApplication app = new VmaApplication();
         app.Initialize(null, measName);
         ScpiTree tree = new ScpiTree();
         app.BuildScpi(tree);
         app.Start();
         PrintMeasurements(app);

         // The names are copied into a list first, so a change to the available measurements
         // during a selection cannot break this enumeration.
         foreach (string name in app.AvailableMeasurements.Select(m => m.Name).ToList())
         {
            app.SelectMeasurement(name);
            IEnumParameter dataSource = app.DataDictionary.SafeGet<IEnumParameter>("Data Source");
            Console.WriteLine($"{name}: Data Source {dataSource.Value}, enabled {dataSource.Enabled}");
            if (app.CurrentMeasurement is IIQCaptureMeasurement)
            {
               ((MeasurementBase)app.CurrentMeasurement).Samples = samples;
               app.DataDictionary.SafeGet<ImmediateAction>("Current Meas To Capture Buffer").Invoke();
               // Execute splits the line at its first space, so the handler registered for
               // :CALCulate:DATA:COMPress? receives PEAK as its argument.
               Console.WriteLine($"  capture buffer length {app.CaptureBuffer.Length}, valid "
                  + $"{app.DataDictionary.SafeGet<IBooleanParameter>("Capture Buffer Valid").Value}, peak "
                  + tree.Execute(":CALCulate:DATA:COMPress? PEAK"));
            }
         }
         Console.WriteLine(":CALCulate:CLIMits:FAIL? " + tree.Execute(":CALCulate:CLIMits:FAIL?"));

         // The notice goes only to the handlers subscribed under the name VMA; with none
         // subscribed, nothing runs.
         LicenseHandlerHelper.GetLicenseHandler().RaiseNotice("VMA", new LogicalLicenseChangedEventArgs());
         Console.Write("After licence notice: ");
         PrintMeasurements(app);

         app.Preset(false);
         Console.WriteLine("After preset: Electrical Atten State "
            + app.DataDictionary.SafeGet<IBooleanParameter>("Electrical Atten State").Value
            + ", Center Frequency Step "
            + app.DataDictionary.SafeGet<IFrequencyParameter>("Center Frequency Step").Value.ToString(CultureInfo.InvariantCulture));

         // Stop comes after the preset and before Dispose, and the amplitude correction state is
         // read after Stop.
         app.Stop();
         Console.WriteLine("After stop: amplitude correction " + app.AmplitudeCorrectionOn);
         app.Dispose();
      }

      private static void PrintMeasurements(VmaApplication app)
      {
         // CurrentMeasurement must be set by this point, or reading its Name throws
         // NullReferenceException.
         Console.WriteLine("Measurements: " + string.Join(" ", app.AvailableMeasurements.Select(m => m.Name))
            + "; current " + app.CurrentMeasurement.Name);
      }
   }
}
