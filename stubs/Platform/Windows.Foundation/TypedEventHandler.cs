// Stand-in for Windows.Foundation.TypedEventHandler (WinRT event delegate with a typed sender).
namespace Windows.Foundation;

public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
