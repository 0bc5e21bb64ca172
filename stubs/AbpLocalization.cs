// Stand-in for ABP localization (Volo.Abp.Localization, AbpUiResource), which no registry serves.
namespace Volo.Abp.Localization
{
    public class AbpLocalizationOptions
    {
        public LocalizationResources Resources { get; } = [];
    }

    public class LocalizationResources : Dictionary<Type, LocalizationResource>
    {
        /// <summary>
        /// A repeated type overwrites its entry here, where ABP throws instead.
        /// </summary>
        public LocalizationResource Add<TResource>() => this[typeof(TResource)] = [];

        public LocalizationResource Get<TResource>() => this[typeof(TResource)];
    }

    public class LocalizationResource : List<Type>
    {
        public LocalizationResource AddBaseTypes(params Type[] types) { AddRange(types); return this; }
    }
}

namespace Localization.Resources.AbpUi
{
    public class AbpUiResource { }
}
