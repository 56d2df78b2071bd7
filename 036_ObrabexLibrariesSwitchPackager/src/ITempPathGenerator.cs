/*
 * Contract that returns a temp folder path for a package id.
 */
using System;

namespace Obrabex.Libraries.SwitchPackager
{
    public interface ITempPathGenerator
    {
        string ForPackage(Guid packageId);
    }
}
