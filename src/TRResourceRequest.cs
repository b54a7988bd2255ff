using UnityEngine;
using Object = UnityEngine.Object;

// A load started by TRResources.LoadAsync: the engine's request, read until it is done.
public class TRResourceRequest
{
    private ResourceRequest request;

    public TRResourceRequest(ResourceRequest request)
    {
        this.request = request;
    }

    public bool isDone { get { return request.isDone; } }

    public Object asset { get { return request.asset; } }
}
