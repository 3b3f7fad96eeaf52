/*
 * Groups the program's enumerations as nested types of one class, so each is referred to as
 * Enums.X. The Description attributes from System.ComponentModel attach a lowercase text name to
 * the role members.
 */
using System.ComponentModel;

public class Enums
{
    #region [ RoleType ]
    /// <summary>
    /// NONE is the only role without a Description attribute and, as the first implicit member, has
    /// the value 0.
    /// </summary>
    public enum RoleType
    {
        NONE,
        [Description("master")]
        MASTER,
        [Description("manager")]
        MANAGER,
        [Description("housekeeping")]
        HOUSEKEEPING,
        [Description("manager_mobilekey")]
        MANAGER_MOBILEKEY,
        [Description("doorlock_setting")]
        DOORLOCK_SETTING
    }
    #endregion

    #region [ NavigationPageType ]
    /// <summary>
    /// 현재 표시되고 있는 Page
    /// </summary>
    public enum NavigationPageType
    {
        /// <summary>
        /// Members take implicit values in declaration order, from BUILDING_MAIN as 0 up to
        /// GLOBAL_SERVICE as 24, so inserting or reordering members changes their numbers.
        /// </summary>
        BUILDING_MAIN,
        FLOOR_MAIN,
        HOUSE_ROOM,
        ISSUE_CALENDAR,
        ISSUE_KEY,
        STAFF_MAIN,
        STAFF_KEY,
        EDIT_PROPERTY,
        EDIT_BUILDING,
        EDIT_FLOOR,
        EDIT_HOUSE_ROOM,
        EDIT_HOUSE_DETAIL,
        EDIT_RESERVATION,
        REPORT,
        VIEW_CATEGORY,
        LOGIN,
        FIND_PASSWORD,
        SELECT_PROPERTY,
        CREATE_ACCOUNT,
        EDIT_COMMONROOM,
        TENANT_PROHIBIT,
        GLOBAL_SETTING,
        GLOBAL_HELP,
        GLOBAL_ACCOUNT,
        GLOBAL_SERVICE
    }
    #endregion

    #region [ PopupType ]
    /// <summary>
    /// 팝업 타입
    /// </summary>
    public enum PopupType
    {
        INFO,
        WARN,
        CUSTOM
    }
    #endregion

    #region [ PopupBoxButton ]
    /// <summary>
    /// 팝업 버튼
    /// </summary>
    public enum PopupBoxButton
    {
        NONE,
        CANCEL_OK,
        CLOSE,
        CANCEL_DELETE
    }
    #endregion

    #region [ KeyType ]
    /// <summary>
    /// 발행 Key Type
    /// </summary>
    public enum KeyType
    {
        CARD,
        PINCODE,
        MOBILE
    }
    #endregion

    #region [ IssueKeyTimeType ]
    /// <summary>
    /// 일회용 Key Type
    /// 0~254 : hour (0 제외)
    /// 255 : day
    /// </summary>
    public enum IssueKeyTimeType
    {
        /// <summary>
        /// LONG is declared first but holds 255; ONE_TIME is the 0 value and therefore the enum's
        /// default.
        /// </summary>
        LONG = 255,
        ONE_TIME = 0,
        DAY = 1,
        HOUR = 2,
        HOUR_H = 3,
        MINUTE = 4
    }
    #endregion

    #region [ PinCodeTimeType ]
    /// <summary>
    /// PIN CODE Type
    /// 안심콜(Smart Call) 발행 타입 : 하루 / 시간
    /// </summary>
    public enum PinCodeTimeType
    {
        /// <summary>
        /// The numbers match IssueKeyTimeType only up to 2: here 3 is min, while there 3 is HOUR_H
        /// and minutes are 4.
        /// </summary>
        Disposable = 0,
        day = 1,
        hour = 2,
        min = 3
    }
    #endregion


} //class
