// Namespaces the view models import without using any of their types.
namespace Constants.Enumerator { }
namespace ControleDeAcesso.Constants { }
namespace GRBase.facilities { }
namespace Infra.Service { }
