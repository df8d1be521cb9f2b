namespace EvlaNia.Models
{
    /// <summary>
    /// A guest account as the server sends it. RoleId 1 or less is an unbilled role.
    /// </summary>
    public class UserModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public int RoleId { get; set; }
        public decimal AccountBalance { get; set; }
        public decimal PromoBalance { get; set; }

        public UserModel()
        {
        }

        public UserModel(UserModel user)
        {
            Id = user.Id;
            Name = user.Name;
            Username = user.Username;
            Password = user.Password;
            RoleId = user.RoleId;
            AccountBalance = user.AccountBalance;
            PromoBalance = user.PromoBalance;
        }
    }
}
