/*
 * Backs the guest info screen for one order. The constructor reads the promo code and the
 * checked-in guest from the order. It then fetches the guest's info, privileges and recommended
 * products from the loyalty client and fills the bound properties and collections. Both histories
 * are kept as full lists, newest first, and shown one page at a time through ShowPage. The promo
 * code is stored on the order when activated. Points are only kept on the model until
 * GoToPaymentEditor puts the calculation, gifts and discount on the order and closes the window.
 * GoToBack and ClosePopUp leave through the shared ViewSession.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Awesome.Iiko.SailPlayClients.Enums;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Models;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Views;
using Serilog;

namespace SailPlayPlugin.App.Wpf.Models
{
    /// <summary>
    /// Guest info screen of the order's checked-in guest: history, privileges, products, points write-off and promo code.
    /// </summary>
    public class OrderGuestInfoModel : BaseModel
    {
        /// <summary>
        /// Each page shows five history rows, and the page buttons move the index by this step.
        /// </summary>
        private const int HistoryPageSize = 5;

        private readonly IViewManager _viewManager;
        private readonly Action<Exception> _onError;
        /// <summary>
        /// These hold the full histories behind the paged views and are replaced with the sorted
        /// lists once the guest loads.
        /// </summary>
        private List<OrderHistory> _ordersHistory = new();
        private List<PointsHistory> _pointsHistory = new();

        /// <summary>
        /// Only _promocode gets the empty string. _phone, _name and _tags start null.
        /// </summary>
        private string _phone, _name, _tags, _promocode = string.Empty;
        /// <summary>
        /// Each history index is the position of the first row on the page shown, starting at 0.
        /// </summary>
        private int _points, _balance, _ordersHistoryIndexView, _pointsHistoryIndexView;
        private bool _isPointsActivated, _isPromocodeActivated;
        /// <summary>
        /// Write-off stays hidden until a positive confirmed balance is loaded.
        /// </summary>
        private Visibility _enabledBonusWriteOff = Visibility.Collapsed;
        /// <summary>
        /// The guest info section is shown first. ShowSection then keeps just the one requested
        /// section visible.
        /// </summary>
        private Visibility _guestInfoVisibility = Visibility.Visible;
        private Visibility _ordersHistoryVisibility = Visibility.Collapsed;
        private Visibility _pointsHistoryVisibility = Visibility.Collapsed;
        private Visibility _privilegeVisibility = Visibility.Collapsed;
        private ObservableCollection<Product> _favoriteProductCollection = new();
        private ObservableCollection<Product> _recommendationProductCollection = new();
        private ObservableCollection<MarketingAction> _personalActionCollection = new();

        public IOperationService OperationService { get; }
        public Guid OrderId { get; }

        public string Phone { get => _phone; set { _phone = value; OnPropertyChanged(nameof(Phone)); } }
        /// <summary>
        /// First and middle name, as the check-in keeps them.
        /// </summary>
        public string Name { get => _name; set { _name = value; OnPropertyChanged(nameof(Name)); } }
        public string Tags { get => _tags; set { _tags = value; OnPropertyChanged(nameof(Tags)); } }
        public string Promocode { get => _promocode; set { _promocode = value; OnPropertyChanged(nameof(Promocode)); } }
        /// <summary>
        /// Points to write off.
        /// </summary>
        public int Points { get => _points; set { _points = value; OnPropertyChanged(nameof(Points)); } }
        /// <summary>
        /// The guest's confirmed points.
        /// </summary>
        public int Balance { get => _balance; set { _balance = value; OnPropertyChanged(nameof(Balance)); } }
        public bool IsPointsActivated { get => _isPointsActivated; set { _isPointsActivated = value; OnPropertyChanged(nameof(IsPointsActivated)); } }
        public bool IsPromocodeActivated { get => _isPromocodeActivated; set { _isPromocodeActivated = value; OnPropertyChanged(nameof(IsPromocodeActivated)); } }
        public Visibility EnabledBonusWriteOff { get => _enabledBonusWriteOff; set { _enabledBonusWriteOff = value; OnPropertyChanged(nameof(EnabledBonusWriteOff)); } }
        public Visibility GuestInfoVisibility { get => _guestInfoVisibility; set { _guestInfoVisibility = value; OnPropertyChanged(nameof(GuestInfoVisibility)); } }
        public Visibility OrdersHistoryVisibility { get => _ordersHistoryVisibility; set { _ordersHistoryVisibility = value; OnPropertyChanged(nameof(OrdersHistoryVisibility)); } }
        public Visibility PointsHistoryVisibility { get => _pointsHistoryVisibility; set { _pointsHistoryVisibility = value; OnPropertyChanged(nameof(PointsHistoryVisibility)); } }
        public Visibility PrivilegeVisibility { get => _privilegeVisibility; set { _privilegeVisibility = value; OnPropertyChanged(nameof(PrivilegeVisibility)); } }

        public ObservableCollection<Product> FavoriteProductCollection { get => _favoriteProductCollection; set { _favoriteProductCollection = value; OnPropertyChanged(nameof(FavoriteProductCollection)); } }
        public ObservableCollection<Product> RecommendationProductCollection { get => _recommendationProductCollection; set { _recommendationProductCollection = value; OnPropertyChanged(nameof(RecommendationProductCollection)); } }
        public ObservableCollection<MarketingAction> PersonalActionCollection { get => _personalActionCollection; set { _personalActionCollection = value; OnPropertyChanged(nameof(PersonalActionCollection)); } }
        /// <summary>
        /// The page of the orders history shown, from OrdersHistoryIndexView.
        /// </summary>
        public ObservableCollection<OrderHistory> OrdersHistoryView { get; } = new();
        public ObservableCollection<PointsHistory> PointsHistoryView { get; } = new();
        public ObservableCollection<PrivilegeItem> PrivilegeItemCollection { get; } = new();
        public int OrdersHistoryIndexView { get => _ordersHistoryIndexView; private set { _ordersHistoryIndexView = value; OnPropertyChanged(nameof(OrdersHistoryIndexView)); } }
        public int PointsHistoryIndexView { get => _pointsHistoryIndexView; private set { _pointsHistoryIndexView = value; OnPropertyChanged(nameof(PointsHistoryIndexView)); } }

        /// <summary>
        /// Creates a model with no services or order that loads nothing.
        /// </summary>
        public OrderGuestInfoModel()
        {
        }

        public OrderGuestInfoModel(Guid orderId, IViewManager viewManager, IOperationService operationService, Action<Exception> onError)
        {
            OrderId = orderId;
            _viewManager = viewManager;
            OperationService = operationService;
            _onError = onError;

            // LoadGuestInfo runs inside the constructor without a catch, so an exception from the
            // loyalty client reaches whoever constructs the model.
            LoadGuestInfo();
        }

        /// <summary>
        /// Loads the order's checked-in guest with history from the loyalty service.
        /// </summary>
        private void LoadGuestInfo()
        {
            var order = OperationService.GetOrderById(OrderId);
            // With no stored code the field shows an empty string, and the code counts as
            // activated only when one is stored.
            Promocode = order.GetPromocode() ?? string.Empty;
            IsPromocodeActivated = order.GetPromocode() != null;

            var checkinData = order.GetCheckinData();
            Phone = checkinData?.UserPhone;
            // Trim drops the separating space when a part is missing; with no guest the name is
            // empty.
            Name = $"{checkinData?.FirstName} {checkinData?.MiddleName}".Trim();
            var userInfo = checkinData == null ? null : PluginContext.UserClient.GetUserInfo(checkinData.GetUserId(), 1).Data;
            // This covers both no checked-in guest (userInfo null) and a failed response. The
            // screen keeps its defaults: write-off hidden and the histories empty.
            if (userInfo is not { Status: ResponceStatus.Success })
            {
                OperationService.AddErrorMessage($"Не удалось получить информацию о госте {Phone}", "SailPlayPlugin", TimeSpan.FromSeconds(3));
                return;
            }

            Balance = userInfo.Points.Confirmed;
            EnabledBonusWriteOff = Balance > 0 ? Visibility.Visible : Visibility.Collapsed;
            Tags = String.Join(", ", userInfo.Tags);

            // Each purchase becomes one row, with its products joined as "name xquantity". For
            // example, two of A and one of B gives "A x2, B x1".
            _ordersHistory = userInfo.Purchases.OrderByDescending(p => p.Date).Select(p => new OrderHistory
            {
                Date = p.Date,
                Sum = p.Sum,
                Products = String.Join(", ", p.Products.Select(x => $"{x.Name} x{x.Quantity}"))
            }).ToList();
            _pointsHistory = userInfo.PointsEvents.OrderByDescending(p => p.Date)
                .Select(p => new PointsHistory { Date = p.Date, Points = p.Points, Description = p.Description }).ToList();
            // Index 0 always passes ShowPage, so the first page is filled even when a history
            // holds fewer than five rows.
            ShowPage(_ordersHistory, OrdersHistoryView, 0);
            ShowPage(_pointsHistory, PointsHistoryView, 0);

            var userId = checkinData.GetUserId();
            // A null privilege list is treated as empty, as are the recommended codes below.
            foreach (var privilege in PluginContext.UserClient.GetPrivileges(userId).Data ?? new())
            {
                PrivilegeItemCollection.Add(new PrivilegeItem { Name = privilege.Name, Description = privilege.Description });
            }

            // Favourites are what the guest bought most, recommendations come from the loyalty service.
            FavoriteProductCollection = ToMenuProducts(userInfo.Purchases.SelectMany(p => p.Products)
                .GroupBy(p => p.Code).OrderByDescending(g => g.Sum(p => p.Quantity)).Select(g => g.Key));
            RecommendationProductCollection = ToMenuProducts(PluginContext.UserClient.GetRecommendedProducts(userId).Data ?? new());
            // The actions are calculated with no promo code, whatever code is stored on the order.
            PersonalActionCollection = new(order.CalculateMarketingActions(null).Actions
                .Select(a => new MarketingAction { Name = a.Name, Description = a.Description }));
        }

        /// <summary>
        /// Maps codes to active menu products, keeping the order of the codes and dropping codes
        /// missing from the menu. The menu is fetched once per call.
        /// </summary>
        private ObservableCollection<Product> ToMenuProducts(IEnumerable<string> codes)
        {
            var menu = OperationService.GetActiveProducts();
            return new(codes.Select(code => menu.FirstOrDefault(p => p.Code == code)).Where(p => p != null)
                .Select(p => new Product { Code = p.Code, Name = p.Name, Price = p.Price }));
        }

        public void GuestInfoSelect() => ShowSection(guestInfo: true);
        public void OrdersHistorySelect() => ShowSection(ordersHistory: true);
        public void PointsHistorySelect() => ShowSection(pointsHistory: true);
        public void PrivilegeSelect() => ShowSection(privilege: true);

        /// <summary>
        /// All four visibilities are set on each call, so the previous section hides as the chosen
        /// one shows.
        /// </summary>
        private void ShowSection(bool guestInfo = false, bool ordersHistory = false, bool pointsHistory = false, bool privilege = false)
        {
            GuestInfoVisibility = guestInfo ? Visibility.Visible : Visibility.Collapsed;
            OrdersHistoryVisibility = ordersHistory ? Visibility.Visible : Visibility.Collapsed;
            PointsHistoryVisibility = pointsHistory ? Visibility.Visible : Visibility.Collapsed;
            PrivilegeVisibility = privilege ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// From index 0 the page before is -5, which ShowPage rejects, so nothing changes.
        /// </summary>
        public void UpOrdersHistoryIndexView()
        {
            if (ShowPage(_ordersHistory, OrdersHistoryView, OrdersHistoryIndexView - HistoryPageSize))
                OrdersHistoryIndexView -= HistoryPageSize;
        }

        /// <summary>
        /// With 12 rows the index goes 0, 5, 10. The page at 10 shows two rows, and 15 is rejected
        /// because 15 ≥ 12.
        /// </summary>
        public void DownOrdersHistoryIndexView()
        {
            if (ShowPage(_ordersHistory, OrdersHistoryView, OrdersHistoryIndexView + HistoryPageSize))
                OrdersHistoryIndexView += HistoryPageSize;
        }

        public void UpPointsHistoryIndexView()
        {
            if (ShowPage(_pointsHistory, PointsHistoryView, PointsHistoryIndexView - HistoryPageSize))
                PointsHistoryIndexView -= HistoryPageSize;
        }

        public void DownPointsHistoryIndexView()
        {
            if (ShowPage(_pointsHistory, PointsHistoryView, PointsHistoryIndexView + HistoryPageSize))
                PointsHistoryIndexView += HistoryPageSize;
        }

        /// <summary>
        /// Shows the page of the history from the index; a page past either end is not shown.
        /// </summary>
        private static bool ShowPage<T>(List<T> history, ObservableCollection<T> view, int index)
        {
            // Index 0 passes even on an empty history so the view can be filled at load. The
            // callers change the index only after this returns true, keeping index and view in
            // step.
            if (index < 0 || (index > 0 && index >= history.Count))
                return false;

            view.Clear();
            foreach (var item in history.Skip(index).Take(HistoryPageSize))
            {
                view.Add(item);
            }
            return true;
        }

        /// <summary>
        /// AddProduct uses First, which throws when no active product has the code. This method
        /// tests the same condition.
        /// </summary>
        public bool CanAddProduct(string code) => OperationService.GetActiveProducts().Any(p => p.Code == code);

        public void AddProduct(string code)
        {
            var product = OperationService.GetActiveProducts().First(p => p.Code == code);
            // The product is added once at its menu price to the order as fetched now.
            OperationService.AddOrderItem(OperationService.GetOrderById(OrderId), product, 1, product.Price);
            OperationService.AddNotificationMessage($"{product.Name} добавлен в заказ", "SailPlayPlugin", TimeSpan.FromSeconds(3));
        }

        /// <summary>
        /// Takes the points to write off: a whole number, at most the balance and the order's sum.
        /// </summary>
        public void ShowPointsKeyboard()
        {
            try
            {
                // The keyboard starts from the current points and allows up to seven characters;
                // the plugin window is minimized while it is shown.
                var text = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, "Введите количество баллов для списания", Points.ToString(), 7);
                var orderSum = OperationService.GetOrderById(OrderId).Sum;
                // NumberStyles.None accepts digits only, so signs, spaces, separators, values too
                // large for int and a null text all fail. For example, with a balance of 300 and
                // an order sum of 250, "280" is rejected and "200" is taken.
                if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var points) || points > Balance || points > orderSum)
                {
                    OperationService.AddErrorMessage($"Нельзя списать '{text}' баллов: на балансе {Balance}, сумма заказа {orderSum}", "SailPlayPlugin", TimeSpan.FromSeconds(3));
                    return;
                }

                Points = points;
                // A new amount has to be activated again before it counts toward the discount.
                IsPointsActivated = false;
            }
            catch (Exception e)
            {
                // Failures are only logged, and Points keeps its previous value.
                Log.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Activates the points, first through the SMS dialog when the check-in asks for it.
        /// </summary>
        public void PointsActivate()
        {
            try
            {
                var order = OperationService.GetOrderById(OrderId);
                var checkinData = order.GetCheckinData();
                if (checkinData.IsNeedSmsVerification)
                {
                    var smsKeyboard = SmsKeyboardView.Generator(checkinData.UserPhone, _viewManager, OperationService);
                    smsKeyboard.Owner = ViewModel.Window;
                    // The owner keeps the dialog over this window. Any result but true, cancel
                    // included, leaves the points inactive.
                    if (smsKeyboard.ShowDialog() != true)
                        return;

                    checkinData.IsNeedSmsVerification = false;
                    // The cleared flag is stored on the order, so later activations for this order
                    // skip the SMS code.
                    order.SetCheckinData(checkinData, OperationService);
                }

                IsPointsActivated = true;
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        public void ClearPoints()
        {
            Points = 0;
            IsPointsActivated = false;
        }

        public void ShowPromocodeKeyboard()
        {
            try
            {
                // The returned text replaces the field as it is, but nothing reaches the order
                // until PromocodeActivate.
                Promocode = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, "Введите промокод", Promocode, 20);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        public void PromocodeActivate()
        {
            try
            {
                // ApplyPromocode stores the code only when a calculated action carries a promo
                // code. Otherwise it shows the error itself and returns false.
                IsPromocodeActivated = OperationService.GetOrderById(OrderId).ApplyPromocode(Promocode, OperationService);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        public void RemovePromocode()
        {
            // This removes the stored code from the order.
            OperationService.GetOrderById(OrderId).ClearPromocodeData(OperationService);
            Promocode = string.Empty;
            IsPromocodeActivated = false;
        }

        /// <summary>
        /// Puts the marketing actions, gifts and the loyalty discount with the activated points on the order, then goes on to payment.
        /// </summary>
        public void GoToPaymentEditor()
        {
            try
            {
                // Each step returns the order fetched again, so the next step sees the earlier
                // change. The gifts read the stored result, and the discount adds the points to
                // its Discount but is capped at the order's sum. For example, a discount of 50,
                // 100 points and a sum of 120 give 120.
                OperationService.GetOrderById(OrderId)
                    .MarketingActionCalc(OperationService)
                    .ProcessingAddingGiftsToOrder(OperationService)
                    .AddSailPlayDiscount(IsPointsActivated ? Points : 0, OperationService);

                // Dispose clears the model's handlers and is skipped when the chain throws.
                Dispose();
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
            finally
            {
                // The window closes even after a failure. Because it is the session's current
                // window, ViewSession also ends the session.
                ViewModel.Window.Dispatcher.Invoke(() => { ViewModel.Window.Close(); });
            }
        }

        public void GoToBack()
        {
            // ViewSession replaces this window. The replaced window closes without ending the
            // session.
            PluginContext.ViewSession.ShowView(() => ActionSelectorView.Generator(OrderId, _viewManager, OperationService, _onError));
        }

        public void ClosePopUp()
        {
            try
            {
                // Cancellation is reported through the error callback, and the finally block
                // closes the session even if that callback throws.
                _onError?.Invoke(new OperationCanceledException());
            }
            finally
            {
                PluginContext.ViewSession.Close();
            }
        }
    }
}
