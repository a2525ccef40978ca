// Namespace the view models import without using any of its types.
namespace Constants.Enumerator { }
