/*
 * Keeps one shared registry of users, created on first use. Add returns the existing user with the
 * same Id instead of adding a duplicate. Decode_Data copies server user data onto that entry.
 * Get_User_Key builds storage keys scoped to the owner's Id.
 */
using System.Collections.Generic;

// 紀錄目前的所有User 訊息
public class TUsers
{
  // 商店資料
  public class TShop_Data
  {
    public int Base_Coin;
    public int Base_Solves;
    public int[] Type_ary;
    public int[] Body_ary;
    public int[] Backpack_ary;
    public int[] Bag_ary;
    public int[] Scarf_ary;
    public int[] Hat_ary;
    public int[] Glasses_ary;
    public int[] Minihat_ary;
    public int[] Hand_ary;

    /// <summary>
    /// A new player starts with 300 coins and 30 solves; each array holds one count per item of its
    /// category, all zero at first.
    /// </summary>
    public TShop_Data()
    {
      // 新玩家給的
      Base_Coin = 300;
      Base_Solves = 30;

      // 個別道具數量
      Type_ary = new int[3];
      Body_ary = new int[42];
      Backpack_ary = new int[4];
      Bag_ary = new int[4];
      Scarf_ary = new int[3];
      Hat_ary = new int[1];
      Glasses_ary = new int[4];
      Minihat_ary = new int[4];
      Hand_ary = new int[2+3+4];
    }
  }

  private static TUsers FInstance;

  // 陣列
  private readonly List<TUser> FItems;

  // 是否有管理者權限
  public bool Admin_Flag;

  // 自己的人員ID
  public TUser Owner;

  public TUsers()
  {
    FItems = new List<TUser>();
  }

  // 取得執行實體TUsers
  public static TUsers Instance
  {
    get
    {
      if (FInstance == null)
      {
        FInstance = new TUsers();
      }
      return FInstance;
    }
  }

  // 清空
  public void Clear(){
    FItems.Clear();
  }

  // 取得 User
  public TUser Get(int _id)
  {
    TUser User = null;
    // A linear scan that returns the first user with a matching Id, or null when none matches.
    for (int idx = 0; idx < FItems.Count; ++idx)
    {
      User = FItems[idx];
      if (User.Id == _id)
      {
        break;
      }

      User = null;
    }
    return User;
  }  

  // 增加 User
  public TUser Add(int _id)
  {
    TUser user = Get(_id);
    if (user != null) return user;

    user = new TUser();
    user.Id = _id;
    FItems.Add(user);
    return user;
  }

  // 將 TClient.TCmd_User_Data 轉成 TUser
  public TUser Decode_Data(TClient.TCmd_User_Data _data)
  {
    if (_data == null) return null;

    // Reuses any existing entry for the Id, so repeated data updates one user; Like_State and
    // Error are not touched.
    TUser res = Add(_data.Id);
    res.NickName = _data.NickName;
    res.Image_Url = _data.Image_Url;
    res.Country = _data.Country;
    res.Login_DateTime = _data.Login_DateTime;
    res.Like_Count = _data.Like_Count;
    res.DisLike_Count = _data.DisLike_Count;

    return res;
  }

  // 取得User KEY
  public string Get_User_Key(string _key)
  {
    // With owner Id 42 and key "Sound" the result is "User_42_Sound"; with no owner it is
    // "User_0_Sound".
    int owner_id = (Owner == null ? 0 : Owner.Id);
    string res = string.Format("User_{0}_{1}", owner_id, _key);
    return res;
  }
}
