// Namespaces the files name in their usings and that hold no type of their own.
namespace vStock.Common.Views { }
namespace vStock.Common.Interfaces { }
