using System;
using System.Linq;
using System.Reflection;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;

namespace DalmeLio.Apps
{
    public abstract class AppFactoryBase
    {
        public abstract bool CanOpen(FileEntryBase file, OpenType openType);

        public ISettingsService SettingsService { get; set; }

        public virtual bool IsForWin10OrLater => false;

        private readonly Type _appType;

        protected AppFactoryBase()
        {
            var assembly = GetType().Assembly;
            // Each plug-in assembly is expected to export at most one concrete AppBase subclass
            // (abstract bases such as GoogleDriveApps' GoogleDriveBaseApp are skipped); a second
            // one makes SingleOrDefault throw, and none leaves AppType null.
            _appType = assembly.GetExportedTypes().SingleOrDefault(t => t.IsSubclassOf(typeof(AppBase)) && !t.IsAbstract);
        }

        public Type AppType => _appType;

        public virtual AppBase CreateInstanceIfCanOpen(FileEntryBase file, OpenType openType)
        {
            return !CanOpen(file, openType) ? null : CreateInstance();
        }

        public virtual AppBase CreateInstance(params object[] args)
        {
            // Arguments are passed to the app type's constructor, so their count and types must
            // match one of its constructors.
            return (AppBase) Activator.CreateInstance(AppType, args).BuildUp();
        }
    }
}
