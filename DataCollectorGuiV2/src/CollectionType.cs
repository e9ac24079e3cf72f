namespace DataCollectorGuiV2
{
    /// <summary>
    /// The product the wizard serves; the Scan Type screen shows that product's choices.
    /// </summary>
    public enum CollectionType
    {
        COLLECTION_TYPE_STANDARD,
        COLLECTION_TYPE_BDR,
        COLLECTION_TYPE_PCI,
        COLLECTION_TYPE_HIPAA,
        COLLECTION_TYPE_AUDIT_GURU_GDPR,
        COLLECTION_TYPE_GDPR,
        COLLECTION_TYPE_AUDIT_GURU,
        COLLECTION_TYPE_CM_GRC
    }
}
