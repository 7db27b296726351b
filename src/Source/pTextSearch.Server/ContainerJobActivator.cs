/*
 * Lets Hangfire build job objects from the application's IServiceProvider. ContainerJobActivator
 * resolves a type directly, and each job scope is a SimpleJobActivatorScope. The scope resolves
 * through that activator, remembers every IDisposable instance it hands out, and disposes them all
 * when Hangfire ends the scope.
 */
using System;
using System.Collections.Generic;
using Hangfire;

namespace TextSearch.Console
{
    public class ContainerJobActivator : JobActivator
    {
        private readonly IServiceProvider _serviceProvider;

        public ContainerJobActivator(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public override object ActivateJob(Type type)
        {
            // GetService returns null when the type is not registered.
            return _serviceProvider.GetService(type);
        }

        public override JobActivatorScope BeginScope(JobActivatorContext context)
        {
            return new SimpleJobActivatorScope(this);
        }
    }

    internal class SimpleJobActivatorScope : JobActivatorScope
    {
        private readonly JobActivator _activator;
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        public SimpleJobActivatorScope(JobActivator activator)
        {
            _activator = activator ?? throw new ArgumentNullException(nameof(activator));
        }

        public override object Resolve(Type type)
        {
            var instance = _activator.ActivateJob(type);
            if (instance is IDisposable disposable)
            {
                _disposables.Add(disposable);
            }

            return instance;
        }

        /// <summary>
        /// Disposes in the order the instances were resolved; if one Dispose throws, the later ones
        /// are not reached.
        /// </summary>
        public override void DisposeScope()
        {
            foreach (var disposable in _disposables)
            {
                disposable.Dispose();
            }
        }
    }
}
