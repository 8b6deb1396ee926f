namespace Frame.Model.Dtos.Entity
{
    /// <summary>
    /// 带创建、修改、删除信息的实体基类
    /// </summary>
    public class BaseEntity : PrimaryKey
    {
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreationTime { get; set; }
        /// <summary>
        /// 创建人Id
        /// </summary>
        public string? CreatorUserId { get; set; }
        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime? ModifierTime { get; set; }
        /// <summary>
        /// 修改人Id
        /// </summary>
        public string? ModifierUserId { get; set; }
        /// <summary>
        /// 是否删除
        /// </summary>
        public bool IsDeleted { get; set; }
        /// <summary>
        /// 删除时间
        /// </summary>
        public DateTime? DeletionTime { get; set; }
        /// <summary>
        /// 删除人Id
        /// </summary>
        public string? DeleterUserId { get; set; }
    }
}
