/*
 * Empty type used as the element of ApiResult's errors array.
 */
namespace BravaLor.Datasources.Simplicate.API
{
    public class Error
    {
    }
}
