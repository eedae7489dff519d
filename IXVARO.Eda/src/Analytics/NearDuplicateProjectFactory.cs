/*
 * Builds near-duplicate projects for a case and passes each one through every registered decorator
 * in the order they were added. Each decorator wraps the previous result. The decorator list is
 * static, so registrations apply to all later Create calls.
 */
using System;
using System.Collections.Generic;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Analytics
{
    public static class NearDuplicateProjectFactory
    {
        private static readonly List<Func<INearDuplicateProject, INearDuplicateProject>> Decorators = new List<Func<INearDuplicateProject, INearDuplicateProject>>();
        
        public static INearDuplicateProject Create(IEdaCase edaCase)
        {
            INearDuplicateProject project = new NearDuplicateProject(edaCase);
            foreach (var decorator in Decorators)
            {
                project = decorator(project);
            }
            
            return project;
        }

        public static void AddDecorator(Func<INearDuplicateProject, INearDuplicateProject> decorator)
        {
            Decorators.Add(decorator);
        }
    }
}
