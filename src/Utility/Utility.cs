/*
 * Shared enum of cell value outcomes, and an interface exposing an arrival event with a
 * FutureIsHere flag.
 */
using System;

namespace RenteTia.Utility
{
    public enum CellResult
    {
        CellValueNotSet,
        CellValueSet,
        CellValueEmpty
    }

    public interface IFuture
    {
        event EventHandler FutureHasArrived;
        bool FutureIsHere { get; }
    }
}
