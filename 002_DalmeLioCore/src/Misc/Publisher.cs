/*
 * Publishes MediatR notifications through a custom mediator. Each handler is started on the thread
 * pool and the call returns at once. Strategies are looked up in a dictionary keyed by
 * PublishStrategy. Only ParallelNoWait is registered, and Publish always uses it.
 */
using MediatR;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DalmeLio.Core.Misc
{
    public class Publisher
    {
        private readonly IDictionary<PublishStrategy, IMediator> _strategies = new Dictionary<PublishStrategy, IMediator>();

        public Publisher(ServiceFactory serviceFactory)
        {
            // The mediator is built with PublishCore as its publish function, which gives it the
            // dispatch loop below.
            _strategies[PublishStrategy.ParallelNoWait] = new CustomMediator(serviceFactory, PublishCore);
        }

        public Task Publish<TNotification>(TNotification notification)
        {
            return PublishNotification(notification, PublishStrategy.ParallelNoWait, default);
        }

        private Task PublishNotification<TNotification>(
            TNotification notification,
            PublishStrategy publishStrategy,
            CancellationToken cancellationToken)
        {
            // A strategy that is not registered raises ArgumentException naming it.
            if (!_strategies.TryGetValue(publishStrategy, out IMediator mediator))
            {
                throw new ArgumentException($"Strategy {publishStrategy} not found");
            }

            return mediator.Publish((object)notification, cancellationToken);
        }

        private Task PublishCore(
            IEnumerable<Func<INotification, CancellationToken, Task>> allHandlers,
            INotification notification,
            CancellationToken cancellationToken)
        {
            foreach (var handler in allHandlers)
            {
                // Each handler is started with Task.Run and its task is discarded. The returned
                // task therefore completes before the handlers finish, and the caller never sees
                // their exceptions.
                _ = Task.Run(() => handler(notification, cancellationToken), cancellationToken);
            }

            return Task.CompletedTask;
        }
    }
}
