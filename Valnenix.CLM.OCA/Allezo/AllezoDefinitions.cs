using LannoNex.Diagnostics;
using System;

namespace Valnenix.CLM.OCA.Allezo { 
/// <summary>
/// Error codes shared by the Allezo check. Zero means success and all failures are negative.
/// </summary>
class AllezoDefinitions
{
    //Define the reasons why Backup Express is not compatible
    public const Int32 ERR_NO_ERROR = 0;
    public const Int32 ERR_REASON_BEX_NOT_INSTALLED = -1;
    public const Int32 ERR_REASON_MACHINE_NOT_LISTED = -2;
    public const Int32 ERR_REASON_MISC_ERROR = -3;
    public const Int32 ERR_REASON_BAD_LICENSE_FILE = -4;
    public const Int32 ERR_REASON_BAD_LICENSEKEYHASH = -5;
    }
}
