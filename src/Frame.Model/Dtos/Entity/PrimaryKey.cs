using SqlSugar;

namespace Frame.Model.Dtos.Entity
{
    /// <summary>
    /// 主键实体
    /// </summary>
    public class PrimaryKey
    {
        /// <summary>
        /// 主键Id
        /// </summary>
        [SugarColumn(IsPrimaryKey = true)]
        public string Id { get; set; }
    }
}
