// Stand-in for the instrument framework: the namespaces that the mode imports and that no
// stand-in type fills.
namespace Agilent.SA.Data.ModeException
{
}

namespace Agilent.SA.Measurements.Dpx
{
}

namespace Agilent.SA.Measurements.EmbeddedLO
{
}

namespace Agilent.SA.Utils.Messages
{
}

namespace Agilent.SA.LoadIQProtocolFile
{
}

namespace Agilent.Sa.System.AwgSystem
{
}

namespace Agilent.SA.RSA.Configuration
{
}

namespace Keysight.SA.Measurements.ACPR
{
}

namespace Keysight.SA.InstConfInterfaces
{
}
