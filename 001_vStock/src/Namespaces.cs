// Namespaces the files name in their usings and that hold no type of their own.
namespace vStock.Common.GestioneTitoli.Yahoo { }
namespace vStock.Common.GestioneTitoli.Ticker { }
namespace vStock.Common.GestioneTitoli.Xtb { }
namespace vStock.Pages { }
namespace vStock.Common.Auth { }
namespace vStock.Common.Services.NotificationManager { }
namespace vStock.Model { }
namespace vStock.Common.Entities.ThemeColors { }
namespace FFImageLoading.Forms { }
namespace vStockCommon { }
