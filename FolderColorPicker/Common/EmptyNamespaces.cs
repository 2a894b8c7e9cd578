// Namespaces of the shared library that the program's files import but take no type from.
namespace Common.Factories
{
}

namespace Common.Core.Utils
{
}

namespace Common.Core.Windows.Forms
{
}

namespace Common.Activation.SpringSoft
{
}
