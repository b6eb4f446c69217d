/*
 * Runs startup and shutdown requests through MediatR. Each type, whether passed in or reported by
 * ContainerService, is sorted by the Order key, created with its parameterless constructor and
 * sent on its own, and each send is awaited before the next begins. An exception from one type is
 * caught so that the types after it still run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Base.Common.Extensions;
using DalmeLio.Core.Base;
using MediatR;

namespace DalmeLio.Core.Services.Implementation;

public partial class ModulesLifetimeService : IModulesLifetimeService
{
    private readonly IMediator mediatR;
    
    public ModulesLifetimeService(IMediator mediator)
    {
        mediatR = mediator;
    }
    
    public async Task InitializeServices()
    {
        // Both public initialization overloads turn their types into a list and pass it to the
        // private overload, so ordering and timing work the same way for either source.
        var initList=ContainerService.GetInitializationTypes();
        
        await InitializeServices(initList.ToList());
    }

    public async Task InitializeServices(params Type[] types)
    {
        await InitializeServices(types.ToList());
    }


    public async Task FinalizeServices()
    {
        var finalizationList=ContainerService.GetFinalizationTypes();
        
        foreach (var type in finalizationList.OrderBy(Order).ToList())
        {
            try
            {
                // CreateInstance needs a public parameterless constructor; when it throws, the
                // catch below moves on to the next type, and a null result is skipped.
                if (Activator.CreateInstance(type) is { } req)
                {
                    await mediatR.Send(req);
                }
            }
            catch (Exception)
            {
            }
        }
    }
    private async Task InitializeServices(List<Type> types)
    {
        // Holds each type with the time its create-and-send step took.
        List<(Type type, TimeSpan time)> timet = new List<(Type type, TimeSpan time)>();

        foreach (var type in types.OrderBy(Order).ToList())
        {
            var time=Stopwatch.StartNew();

            try
            {
                if (Activator.CreateInstance(type) is { } req)
                {
                    await mediatR.Send(req);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Sits in finally so a type is timed and recorded even when its request throws.
                time.Stop();
                timet.Add((type,time.Elapsed));
            }
        }
        
        timet.OrderByDescending(z=>z.time).ToList();
    }
}
