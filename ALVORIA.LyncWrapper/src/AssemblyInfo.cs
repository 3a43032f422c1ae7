// The Lync 2013 plug-in (LyncWrapperSDK.dll) uses this assembly's twins of its missing classes.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("LyncWrapperSDK")]
