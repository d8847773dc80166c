// Stand-in for the ServiceUtility library: the result that services hand back to their callers.
namespace ServiceUtility.Models;

public class ServiceResultError
{
    public string Code { get; set; }
    public string Description { get; set; }
}

public class ServiceResult<T>
{
    public T Data { get; set; }
    public bool Succeeded { get; set; }
    public List<ServiceResultError> Errors { get; set; } = new();

    public ServiceResult<T> AddError(ServiceResultError error)
    {
        Errors.Add(error);
        Succeeded = false;
        return this;
    }

    public ServiceResult<TData> CloneTo<TData>(TData data) => new() { Data = data, Succeeded = Succeeded, Errors = Errors };
}
