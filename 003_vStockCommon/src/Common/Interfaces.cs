namespace vStock.Common.Interfaces
{
    // The namespace the entities' and widgets' usings name; it holds no type of its own.
}
