/*
 * Kind of document a stamp was scanned into: an invoice or a preparation.
 */
namespace pRRO.StampsModels
{
    public enum DocumentType
    {
        Invoice,
        Preparation
    }
}
