/*
 * Writes one JSON callback file per source into the environment's shared callback folder,
 * recording the callback state and the folder of the source's input. The four public methods
 * differ only in the state they pass to SendCallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXVARO.Eda.Models;
using IXVARO.EdaData.Sources;
using VELMELIA.GenUtils.Configuration;

namespace IXVARO.Eda.Processes.SessionProcessing
{
    public class LANROZOCallbacks
    {
        public void ProcessingStarted(IEdaCase parentCase, IEnumerable<Source> sources)
        {
            SendCallback(parentCase, sources, ExploreCallbacks.ExploreCallbackState.ProcessingStarted);
        }

        public void ProcessingComplete(IEdaCase parentCase, IEnumerable<Source> sources)
        {
            SendCallback(parentCase, sources, ExploreCallbacks.ExploreCallbackState.ProcessingComplete);
        }

        public void PopulateStarted(IEdaCase parentCase, IEnumerable<Source> sources)
        {
            SendCallback(parentCase, sources, ExploreCallbacks.ExploreCallbackState.PopulateStarted);
        }

        public void PopulateComplete(IEdaCase parentCase, IEnumerable<Source> sources)
        {
            SendCallback(parentCase, sources, ExploreCallbacks.ExploreCallbackState.PopulateComplete);
        }

        private void SendCallback(IEdaCase parentCase, IEnumerable<Source> sources, ExploreCallbacks.ExploreCallbackState state)
        {
            foreach (var source in sources)
            {
                // The settings are saved to a system temp file first and then moved into the
                // callback folder, so the file is fully written before it appears there under its
                // temp name.
                var tempFile = Path.GetTempFileName();
                var settings = new ExploreCallbacks.ExploreCallbackSettingsJson(new FileConfigurationStorage(tempFile))
                {
                    State = state,
                    SourceFolder = Path.GetDirectoryName(source.Input)
                };
                settings.Save();

                var tempCallbackFile = Path.Combine(parentCase.EdaEnvironment.SharedProperties.DalveVanCallbackFolder, 
                    Path.GetFileName(tempFile));
                File.Move(tempFile, tempCallbackFile);

                // LANROZO could be processing this file, so just because we can move it doesn't mean that we can read/write...
                var sourceFile = new FileInfo(tempCallbackFile);
                // Renaming to a new GUID with a .json extension gives each callback a unique final
                // name in the shared folder. If either move throws, the exception ends the loop
                // and the remaining sources get no callback.
                var callbackFile = Path.Combine(parentCase.EdaEnvironment.SharedProperties.DalveVanCallbackFolder,
                    Guid.NewGuid() + ".json");
                sourceFile.MoveTo(callbackFile);
            }
        }
    }
}
