/*
 * Names cell addresses from 0x00 to 0x3F, each with its decimal value in a trailing comment. Every
 * value is explicit and distinct, so the order of declaration does not affect the values. No
 * members exist at 0x01 to 0x07, 0x0A to 0x17, 0x27 to 0x28, or 0x2E to 0x2F. All values fit the
 * ushort address parameters that ISuperProCore declares.
 */
namespace IXVARO.Eda.Licensing
{
    internal enum Ixvaro5CellAddress
    {
        SerialNumber = 0x00,            //0
        IxvaroAlgorithm1 = 0x08,           //8
        IxvaroAlgorithm2 = 0x09,           //9
        IxvaroEditQC = 0x18,               //24
        IxvaroScanPremium = 0x19,          //25
        IxvaroPrint = 0x1a,                //26
        IxvaroEndorse = 0x1b,              //27
        IxvaroOcr = 0x1c,                  //28
        IxvaroAdmin = 0x1d,                //29 
        IxvaroGold = 0x1e,                 //30
        IxvaroOcr2 = 0x1f,                 //31
        IxvaroCdPublishing = 0x20,         //32
        IxvaroTSI = 0x21,                  //33
        IxvaroEdLoader = 0x22,             //34
        IxvaroEPrint = 0x23,               //35
        IxvaroTIFF = 0x24,                 //36
        IxvaroFullText = 0x25,             //37
        IxvaroOcrAbbyy = 0x26,             //38
        /// <summary>
        /// Declared before EdaPrimary even though its address is one higher.
        /// </summary>
        EdaWorker = 0x2a,               //42
        EdaPrimary = 0x29,              //41
        LUFCounter = 0x31,              //49
        AdministrativeLock = 0x32,      //50
        Locked = 0x33,                  //51
        CDPubFirstExpiration = 0x34,    //52
        UndockedFirstExpiration = 0x35, //53        
        /// <summary>
        /// Its address, 0x30, is lower than the entries above it; only the explicit value decides
        /// it.
        /// </summary>
        LastRunDate = 0x30,             //48
        LastRunTime = 0x36,             //54
        SubscriptionExpiration = 0x37,  //55
        UndockedLicenseValue = 0x38,    //56
        UndockedKeyCount = 0x39,        //57
        MaxVersion = 0x3a,              //58
        GoldScanRemainder = 0x3b,       //59
        GoldScanOffset = 0x3c,          //60
        Disabled = 0x3d,                //61        
        ConcurrentLicenses = 0x3e,      //62
        KeyExpiration = 0x3f,           //63

        /// <summary>
        /// These three fill 0x2B to 0x2D, just after EdaWorker, although they are declared last.
        /// </summary>
        EdaWeb = 0x2b,                  //43        
        NearDup = 0x2c,                 //44
        AlCoder = 0x2d,                 //45
    }
}
