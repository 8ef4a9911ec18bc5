// Stand-in for the maker's GALREVAN.Framework: JobBaseController answers it with 404.
namespace GALREVAN.Framework.Common.Exceptions;

public class NotFoundException : Exception
{
    public NotFoundException() : base("Not found.")
    {
    }
}
