/// <summary>
/// Holds one user's profile and like counts; Like_State starts at -2.
/// </summary>
public class TUser
{
  public int Id;
  public bool Error;
  public string NickName;
  public string Image_Url = string.Empty;
  public string Country;
  public string Login_DateTime;
  public int Like_State = -2;
  public int Like_Count;
  public int DisLike_Count;

  public TUser()
  {
  }
}
