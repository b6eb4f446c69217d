/*
 * Builds the list of local-program entries offered for a file. CanOpen depends only on whether
 * NativeAssociation finds a program for the extension. Only the multi-instance path works: each
 * candidate from AppCandidateCollector becomes an App, then special entries are appended.
 */
using System;
using System.Collections.Generic;
using DalmeLio.Apps;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using LocalApp.Models;
using LocalApp.Utils;

namespace LocalApp
{
    public class AppFactory : AppFactoryBase, IMultipleInstancesApp
    {
        public override bool CanOpen(FileEntryBase file, OpenType openType)
        {
            return NativeAssociation.GetAssociatedProgram(file.Extension) != null;
        }

        public override AppBase CreateInstanceIfCanOpen(FileEntryBase file, OpenType openType)
        {
            throw new NotSupportedException("Use CreateInstancesIfCanOpen instead");
        }

        public virtual List<AppBase> CreateInstancesIfCanOpen(FileEntryBase file, OpenType openType)
        {
            var openWith = new AppCandidateCollector(file.Extension);
            var result = new List<AppBase>();

            foreach (var app in openWith.Candidates())
            {
                try
                {
                    // A candidate whose creation or cast to App throws is left out, and the rest
                    // still load.
                    result.Add((App)CreateInstance(app));
                }
                catch (Exception)
                {
                }
            }

            // The browse entry always follows the candidates. The run-as-executable entry is added
            // only for exact lowercase ".exe" or ".msi".
            result.Add(new App(file, LocalAppEntrySpecial.LookFor).BuildUp());

            if (file.Extension == ".exe" || file.Extension == ".msi")
            {
                result.Add(new App(file, LocalAppEntrySpecial.Executable).BuildUp());
            }

            return result;
        }
    }
}
