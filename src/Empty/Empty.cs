// Namespaces importados pelos view models sem que nenhum tipo deles seja usado.
namespace Constants.Enumerator { }
namespace ControleDeAcesso.Constants { }
namespace GRBase.facilities { }
namespace Infra.Service { }
