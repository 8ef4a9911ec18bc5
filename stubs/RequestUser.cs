// Stand-in for the maker's GALREVAN.Framework: the signed-in user, as far as this project reads it.
namespace GALREVAN.Framework.Business;

public class RequestUser
{
    public Guid ApplicationId { get; set; }
}
