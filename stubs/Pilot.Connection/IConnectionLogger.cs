// Stand-in for the logger interface of the maker's Pilot.Connection library.
using System;

namespace Pilot.Connection
{
    public interface IConnectionLogger
    {
        void Info(string message);
        void Error(Exception exception);
    }
}
