// Namespaces of the project that its files import but from which they use no type.
namespace Results { }
namespace Optimization { }
namespace UrbanFabricSynthesis.StructureObjects { }
namespace GeoModeling.SupportingObjects { }
namespace OptimizationGH.Optimization { }
