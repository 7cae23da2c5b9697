// Namespaces that several files import without using anything from them.
namespace Selvavan.Antenno.Mobile.Shared.Constants { }
namespace Selvavan.Antenno.Mobile.Shared.Managers.Strategy { }
namespace Selvavan.Antenno.Mobile.Shared.BusinessRules { }
namespace Selvavan.Antenno.Mobile.Shared.Helpers { }
