// Namespaces of the ZalmeVan library that the files import without using any of their types.
namespace ZalmeVan.VisualObjects { }
namespace ZalmeVan.Isovist2D { }
