namespace belsaLin
{
    /// <summary>
    /// The products the portal knows; each member name is the component name in the application
    /// repository.
    /// </summary>
    public enum SoftwareProduct
    {
        belsaLin,
        calsariaELEMENTS3,
        calsariaPROFESSIONAL3,
        calsariaSPEC3,
        calsariaCHART3,
        calsariaDYNAM3,
        calsariaPLOT,
        calsariaINSERT3,
        calsariaSDK3,
        LEDCrossConfig,
        calsariaUNIVERSAL
    }

    /// <summary>
    /// The installable applications; each member name is the component name of its installer in
    /// the application repository.
    /// </summary>
    public enum ApplicationType
    {
        belsaLin,
        calsariaSPEC3,
        calsariaDYNAM3,
        calsariaPLOT,
        calsariaINSERT3,
        calsariaSDK3,
        LEDCrossConfig,
        calsariaUNIVERSAL
    }
}
