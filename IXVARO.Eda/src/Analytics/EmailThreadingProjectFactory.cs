/*
 * Creates IEmailThreadingProject instances by wrapping a new EmailThreadingProject in each
 * registered decorator, in registration order, so the decorator added last is outermost.
 */
using IXVARO.Eda.Models;
using System;
using System.Collections.Generic;

namespace IXVARO.Eda.Analytics
{
    public static class EmailThreadingProjectFactory
    {
        /// <summary>
        /// This list is static, so a decorator added once applies to every later Create call in the
        /// process.
        /// </summary>
        private static readonly List<Func<IEmailThreadingProject, IEmailThreadingProject>> Decorators = new List<Func<IEmailThreadingProject, IEmailThreadingProject>>();

        public static void AddDecorator(Func<IEmailThreadingProject, IEmailThreadingProject> decorator)
        {
            Decorators.Add(decorator);
        }

        public static IEmailThreadingProject Create(IEdaCase edaCase)
        {
            IEmailThreadingProject project = new EmailThreadingProject(edaCase);
            foreach (Func<IEmailThreadingProject, IEmailThreadingProject> func in Decorators)
            {
                project = func(project);
            }
            return project;
        }
    }
}
