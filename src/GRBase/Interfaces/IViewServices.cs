/*
 * Declares cursor switching and exception display for a view.
 */
using System;

namespace GRBase.Interfaces
{
    public interface IViewServices
    {
        void ShowWaitCursor();
        void ShowDefaultCursor();
        void ShowError(Exception exception);
    }
}
