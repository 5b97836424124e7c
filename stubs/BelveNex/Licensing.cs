// Stand-in for the licensing parts of the outside libraries BelveNex.Constructs.v10.Licensing and
// BelveNex.Licensing (not available here). The local licence store always refuses: it reports no
// licence counts and a status that is not valid. It makes and accepts no key.
using System;
using BelveNex.Constructs.v10.Licensing;

namespace BelveNex.Constructs.v10.Licensing
{
    public enum LicenseKeyStatusFlag
    {
        NotSet = 0,
        Invalid,
        InsufficientRights,
        Valid,
        ValidFloating,
        ValidTemporaryLicense
    }

    public enum LicenseValidationResult
    {
        NotValidated = 0
    }

    public enum ProductSKU
    {
        NotSet = 0
    }

    /// <summary>
    /// A licence key and what it grants; a new one grants nothing.
    /// </summary>
    [Serializable]
    public class LicenseKeyInfo
    {
        public string LicenseKey { get; set; } = string.Empty;
        public int AM_Premium { get; set; }
        public int AM_Professional { get; set; }
        public int AM_RunTime { get; set; }
        public int OEM { get; set; }
        public LicenseKeyStatusFlag StatusFlag { get; set; }
    }
}

namespace BelveNex.Licensing
{
    /// <summary>
    /// This machine's licence store. It holds no licence.
    /// </summary>
    public class LicensingManagerCOMWrapper
    {
        public void GetLicenseKeyInfo(out LicenseKeyInfo licenseKeyInfo)
        {
            licenseKeyInfo = new LicenseKeyInfo { StatusFlag = LicenseKeyStatusFlag.Invalid };
        }
    }
}
