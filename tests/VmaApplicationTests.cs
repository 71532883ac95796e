using System.Linq;
using Keysight.SA.Data;
using Agilent.SA.LicenseHandlerInterfaces;
using Agilent.SA.Measurements;
using Agilent.SA.Vma;
using Xunit;

// The host's hardware facts are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Agilent.SA.Vma.Tests
{
   public class VmaApplicationTests
   {
      private static VmaApplication Load(ProductFamilyEnum family, string measName = null)
      {
         LicenseUtil.InstrumentProductFamily = family;
         VmaApplication app = new VmaApplication();
         app.Initialize(null, measName);
         return app;
      }

      private static string Names(VmaApplication app)
      {
         return string.Join(" ", app.AvailableMeasurements.Select(m => m.Name));
      }

      [Theory]
      [InlineData(ProductFamilyEnum.Other, null, "CHP WAV MON OBW CCDF ACP SEM SPUR", "MON")]
      [InlineData(ProductFamilyEnum.MeasRX, null, "CHP WAV MON OBW CCDF ACP", "CHP")]
      [InlineData(ProductFamilyEnum.WidebandVector, "OBW", "CHP WAV MON OBW CCDF ACP PAVT", "OBW")]
      public void LoadOffersTheFamilysMeasurements(ProductFamilyEnum family, string measName, string names, string current)
      {
         VmaApplication app = Load(family, measName);

         Assert.Equal(names, Names(app));
         Assert.Equal(current, app.CurrentMeasurement.Name);
         Assert.Equal("VMA.1.0", ((MeasurementBase)app.CurrentMeasurement).FeatureKey);
         Assert.Equal(5e6, app.DataDictionary.SafeGet<IFrequencyParameter>("Center Frequency Step").Value);
         Assert.True(app.DataDictionary.SafeGet<IBooleanParameter>("Electrical Atten State").Value);
      }
   }
}
