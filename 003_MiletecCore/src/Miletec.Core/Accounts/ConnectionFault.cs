namespace Miletec.Core.Accounts;

/// <summary>What kept the program from reaching the service, when it could not.</summary>
public enum ConnectionFault
{
    /// <summary>Nothing, or nothing known.</summary>
    None,

    /// <summary>The service's name did not resolve.</summary>
    NameNotFound,

    /// <summary>No route to the service.</summary>
    NoRoute,

    /// <summary>The secure connection was refused.</summary>
    SecureConnectionRefused,

    /// <summary>Something between here and the service replaced its certificate.</summary>
    SecureConnectionIntercepted,

    /// <summary>This computer's clock is too far off for the certificate.</summary>
    ClockWrong,

    /// <summary>A proxy refused the connection.</summary>
    ProxyRefused,

    /// <summary>The service did not answer in time.</summary>
    TimedOut,

    /// <summary>Some other failure.</summary>
    Unknown,
}
