// Stands in for the app's backend, which can't be had here: the calls of one part of the app.

namespace Backend;

public static partial class BackendServer
{
    static void MapStock(WebApplication app, Store store)
    {
    }
}
