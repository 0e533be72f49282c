// Namespaces that controllers name in using directives but take no type from.
namespace ParkingSystem.ApiData { }
namespace ApiDbProcessor.Common { }
namespace ApiDbProcessor.EmployeeMgmt { }
namespace ApiDbProcessor.FileMgmt { }
