// Stand-ins for the sibling modules that the RIS module depends on.
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Modularity;

namespace Melteria.Shared
{
    public class sharedHttpApiModule : AbpModule { }

    public record CancellationReasonDto(string Reason);
}

namespace Melteria.Masterdata { public class MasterdataHttpApiModule : AbpModule { } }

namespace Melteria.UserManagement
{
    public class UserManagementHttpApiModule : AbpModule { }

    public abstract class UserManagementController : AbpControllerBase { }
}

namespace Melteria.NameTranslator { public class NameTranslatorHttpApiModule : AbpModule { } }

namespace AbpExt.FileManagement { public class FileManagementHttpApiModule : AbpModule { } }

namespace AbpEx.GeneralLedger { public class GeneralLedgerHttpApiModule : AbpModule { } }
