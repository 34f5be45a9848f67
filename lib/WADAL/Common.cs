/*
 * Data access for city names and site-news subscriptions; each method issues one parameterized
 * statement through DbHelperMySQL.
 */
using static QuasaLia.WADAL.DbHelperMySQL;

namespace QuasaLia.WADAL.Common
{
    /// <summary>
    /// 地区数据访问
    /// </summary>
    public class Location
    {
        /// <summary>
        /// 城市的显示名称，没有时为空串
        /// </summary>
        public string GetLocationByCityID(string cityId)
        {
            // GetSingle yields null when no row matches and DBNull when CityName is NULL. The "as
            // string" cast turns both into null, which then becomes "".
            return GetSingle("SELECT CityName FROM Location WHERE CityID=@cityId", new { cityId }) as string ?? "";
        }
    }

    /// <summary>
    /// 订阅网站消息数据访问
    /// </summary>
    public class SubscribeAD
    {
        public void Add(QuasaLia.WAModel.Common.SubscribeAD model)
        {
            // The @Email, @Status and @CreateTime placeholders are filled from the model's
            // properties of the same names.
            ExecuteSql("INSERT INTO SubscribeAD (Email, Status, CreateTime) VALUES (@Email, @Status, @CreateTime)", model);
        }

        /// <summary>
        /// 删除该Email的全部订阅
        /// </summary>
        public void Delete(string email)
        {
            // Removes every row with that Email; no match is not an error.
            ExecuteSql("DELETE FROM SubscribeAD WHERE Email=@email", new { email });
        }
    }
}

namespace QuasaLia.WADAL.Management
{
    /// <summary>
    /// 管理员数据访问
    /// </summary>
    public class Administrators
    {
    }

    /// <summary>
    /// 订阅数据访问
    /// </summary>
    public class Subscribe
    {
    }
}
