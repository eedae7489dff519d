/*
 * Obsolete-marked insert, query and update of job parameters. Query returns JobParameter rather
 * than IJobParameter.
 */
using IXVARO.EdaData;
using System;

namespace IXVARO.Eda.Repositories
{
    [Obsolete("This solely used for TAR review processing")]
    public interface IJobParameters
    {
        int InsertJobParameter(IJobParameter jobParameterObj);
        JobParameter QueryJobParameter(int jobParamId);
        void UpdateJobParameter(IJobParameter jobParameterObj);
    }
}
