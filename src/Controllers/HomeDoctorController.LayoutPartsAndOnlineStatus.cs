/*
 * Builds the layout fragments of the public site (favicon link, language picker, top menu, footer)
 * as child actions, and provides a POST action that lets a nutritionist set their own
 * availability. Language lists, topic lists and the top menu's nutritionist profiles are cached
 * through _cacheManager. The top menu re-reads every cached nutritionist on each request and
 * recomputes its status. Status comes from the stored AvailableStatus, which ChangeOnlineStatus
 * writes, combined with the minutes since that customer's last activity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Topics;
using Nop.Services.OnlineNutritionists;
using Nop.Web.Controllers;
using Nop.Web.Models.Common;
using Nop.Web.Models.OnlineNutritionist;
using System.Data.SqlClient;

namespace Doctor.Controllers
{
    public partial class HomeDoctorController : BasePublicController
    {
        #region Methods

        //favicon

        [ChildActionOnly]
        public ActionResult Favicon()
        {
            // An empty name means no usable custom favicon has been found yet.
            var faviconFileName = "";
            var faviconPictureId = _storeInformationSettings.FaviconPictureId;
            // A picture id of zero or less means no favicon is configured in store settings.
            if (faviconPictureId > 0)
            {
                faviconFileName = _pictureService.GetPictureUrl(faviconPictureId, showDefaultPicture: false);
            }
            // Falls back to the site-root favicon when no id is set or the picture lookup gave no
            // URL.
            if (string.IsNullOrEmpty(faviconFileName))
            {
                // The link is an absolute URL built from the store location, but its existence is
                // checked against the physical file. If the file is missing, nothing is rendered,
                // so the page gets no link to a missing file.
                faviconFileName = $"{_webHelper.GetStoreLocation()}favicon.ico";
                if (!System.IO.File.Exists(Server.MapPath("~/favicon.ico")))
                    return Content("");
            }

            // The cast to object makes MVC treat the string as the model; passing a plain string
            // would select the PartialView overload that takes a view name.
            return PartialView((object)faviconFileName);
        }

        //language
        [ChildActionOnly]
        public ActionResult LanguageSelector()
        {
            // The cache key varies only by store id, so every request in a store reuses the list
            // built on the first miss.
            var availableLanguages = _cacheManager.Get(string.Format("Nop.pres.languages.all-{0}", _storeContext.CurrentStore.Id), () =>
            {
                return _languageService.GetAllLanguages(storeId: _storeContext.CurrentStore.Id)
                    .Select(x => new LanguageModel
                    {
                        Id = x.Id,
                        SystemName = x.Name,
                        Name = x.GetLocalized(y => y.Name),
                        FlagImageFileName = x.FlagImageFileName,
                    })
                    .ToList();
            });

            var model = new LanguageSelectorModel
            {
                CurrentLanguageId = _workContext.WorkingLanguage.Id,
                AvailableLanguages = availableLanguages,
                
                UseImages = _localizationSettings.UseImagesForLanguageSelection
            };

            // With a single language there is nothing to choose, so the selector renders empty.
            if (model.AvailableLanguages.Count == 1)
                return Content("");

            return PartialView(model);
        }

        //top menu
        [ChildActionOnly]
        public ActionResult TopMenu()

        {           
            //model
            var model = new TopMenuModel();
            // Guests get an empty email and the display name "Guest"; registered customers get
            // their own email and full name.
            model.IsAuthenticated = _workContext.CurrentCustomer.IsRegistered();
            model.CustomerEmailUsername = _workContext.CurrentCustomer.IsRegistered() ? _workContext.CurrentCustomer.Email : "";
            model.CustomerFullname = _workContext.CurrentCustomer.IsRegistered() ? _workContext.CurrentCustomer.FullName : "Guest";
            model.IsDoctor = false;

            // IsDoctor is set only when the current customer has a linked nutritionist record that
            // is also Active.
            var onlineNutritionist = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (onlineNutritionist != null && onlineNutritionist.Active)
            {
                model.IsDoctor = true;
            }
            var cacheKeyOnlineNutritionist = string.Format("Nop.pres.onlinenutritionists.topmenu",
                            _workContext.WorkingLanguage.Id,
                            _storeContext.CurrentStore.Id,
                           _storeContext.CurrentStore.Id);

            var onlineNutritionists = _cacheManager.Get(cacheKeyOnlineNutritionist, 60 * 10, () =>
            {
                // The factory runs only on a cache miss and turns every returned nutritionist into
                // a lightweight menu profile.
                var onlineNutritionistList = _onlineNutritionistService.GetOnlineNutritionists(1, 0, 0, 0, 0, 0, 0, int.MaxValue);
                var profiles = new List<OnlineNutritionistProfileTopMenuModel>();
                foreach (var nutritionist in onlineNutritionistList)
                {
                    var profile = new OnlineNutritionistProfileTopMenuModel();
                    profile.OnlineNutritionistId = nutritionist.Id;
                    profile.FullName = nutritionist.FullName;
                    // A profile picture URL is requested only when the Picture navigation is
                    // loaded; otherwise the URL is an empty string.
                    profile.ProfilePicture = nutritionist.Picture != null ? _pictureService.GetPictureUrl((int)nutritionist.PictureId, 400, true) : "";
                    
                    // Status rules: a stored status of Busy or Available counts only if the last
                    // activity was under 5 minutes ago. For example, Available with activity 3
                    // minutes ago gives Online, while activity 12 minutes ago gives Offline
                    // whatever the stored status is.
                    var lastOnlineMinutes = DateTime.UtcNow.Subtract(nutritionist.Customer.LastActivityDateUtc).TotalMinutes;
                    if (nutritionist.AvailableStatus == (int)OnlinePractitionerAvailableStatus.Busy && lastOnlineMinutes < 5)
                    {
                        profile.StatusAvailability = StatusAvailability.Busy;
                    }
                    else if(nutritionist.AvailableStatus == (int)OnlinePractitionerAvailableStatus.Available && lastOnlineMinutes<5) 
                    {
                        profile.StatusAvailability = StatusAvailability.Online;
                    }
                    // At exactly 5 minutes, or for other stored statuses under 5 minutes, no
                    // branch matches and StatusAvailability keeps its default value.
                    if(lastOnlineMinutes > 5)
                    {
                        profile.StatusAvailability = StatusAvailability.Offline;
                    }

                    profiles.Add(profile);
                }
                return profiles;
            });
            model.OnlineNutritionists = onlineNutritionists;
            // A single timestamp is taken so that every profile is measured against the same
            // instant.
            var now = DateTime.UtcNow;
            foreach (var item in model.OnlineNutritionists)
            {
                // Each cached profile is checked against a freshly fetched record, so the menu
                // shows the current status even while the cached list is still valid. If the
                // record is no longer found, the item keeps its cached status.
                var nutritionist = _onlineNutritionistService.GetOnlineNutritionistById(item.OnlineNutritionistId);
                if (nutritionist != null)
                {
                    var lastOnlineMinutes = now.Subtract(nutritionist.Customer.LastActivityDateUtc).TotalMinutes;
                    if (nutritionist.AvailableStatus == (int)OnlinePractitionerAvailableStatus.Busy && lastOnlineMinutes < 5)
                    {
                        item.StatusAvailability = StatusAvailability.Busy;
                    }
                    else if(nutritionist.AvailableStatus == (int)OnlinePractitionerAvailableStatus.Available && lastOnlineMinutes<5)
                    {
                        item.StatusAvailability = StatusAvailability.Online;
                        // OnlineNutritionistNumber is counted only in this loop, so it reflects
                        // just the profiles judged Online on this request.
                        model.OnlineNutritionistNumber++;
                    }
                    if(lastOnlineMinutes > 5)
                    {
                        item.StatusAvailability = StatusAvailability.Offline;
                    }
                }
            }

            return PartialView(model);
        }

        /// <summary>
        /// Renders its view with no model.
        /// </summary>
        [ChildActionOnly]
        public ActionResult TopDoctorMenu()
        {
            return PartialView();
        }

        //footer
        [ChildActionOnly]
        public ActionResult Footer()
        {
            // The key includes the customer's role ids joined by commas, so customers with
            // different role sets get separate cache entries per language and store.
            var cacheKey = string.Format("Nop.pres.topic.footer-{0}-{1}-{2}"
            , _workContext.WorkingLanguage.Id
            , _storeContext.CurrentStore.Id,
            string.Join(",", _workContext.CurrentCustomer.GetCustomerRoleIds()));
            var cachedTopicModel = _cacheManager.Get(cacheKey, () =>
                _topicService.GetAllTopics(_storeContext.CurrentStore.Id)
                    .Where(t => t.IncludeInFooterColumn1 || t.IncludeInFooterColumn2 || t.IncludeInFooterColumn3)
                    .Select(t => new FooterModel.FooterTopicModel
                    {
                        Id = t.Id,
                        Name = t.GetLocalized(x => x.Title),
                        IncludeInFooterColumn1 = t.IncludeInFooterColumn1,
                        IncludeInFooterColumn2 = t.IncludeInFooterColumn2,
                        IncludeInFooterColumn3 = t.IncludeInFooterColumn3
                    })
                    .ToList()
            );
            bool displayFooterBanner = false;
            // The banner is shown on the root path "/" for everyone, and on every page for
            // visitors who are not registered.
            if (Request.Url.PathAndQuery == "/" || !_workContext.CurrentCustomer.IsRegistered())
            {
                displayFooterBanner = true;
            }
            // Each footer image link is resolved only when its id is positive; otherwise the link
            // is an empty string.
            var model = new FooterModel
            {
                StoreName = _storeContext.CurrentStore.GetLocalized(x => x.Name),
                SitemapEnabled = _commonSettings.SitemapEnabled,
                FooterFirstTitle = _commonSettings.FooterFirstTitle,
                FooterFirstDescription=_commonSettings.FooterFirstDescription,
                FooterSecondTitle=_commonSettings.FooterSecondTitle,
                FooterSecondDescription=_commonSettings.FooterSecondDescription,
                FooterThirdTitle=_commonSettings.FooterThirdTitle,
                FooterThirdDescription=_commonSettings.FooterThirdDescription,
                FooterFirstImgId = _commonSettings.FooterFirstImgId,
                FooterSecondImgId = _commonSettings.FooterSecondImgId,
                FooterThirdImgId = _commonSettings.FooterThirdImgId,
                FooterFirstImgLink= _commonSettings.FooterFirstImgId>0? _pictureService.GetPictureUrl(_commonSettings.FooterFirstImgId,0,true):"",
                FooterSecondImgLink = _commonSettings.FooterSecondImgId > 0 ? _pictureService.GetPictureUrl(_commonSettings.FooterSecondImgId, 0, true) : "",
                FooterThirdImgLink = _commonSettings.FooterThirdImgId > 0 ? _pictureService.GetPictureUrl(_commonSettings.FooterThirdImgId, 0, true) : "",
                PhoneNumber = _commonSettings.PhoneNumber,
                WorkingLanguageId = _workContext.WorkingLanguage.Id,
                HidePoweredByNopCommerce = _storeInformationSettings.HidePoweredByNopCommerce,
                DisplayFooterBanner = displayFooterBanner,
                Topics = cachedTopicModel
            };          
            return PartialView(model);
        }
        /// <summary>
        /// Unlike the actions above, this one is not ChildActionOnly and is reached directly by a
        /// POST carrying statusId.
        /// </summary>
        [HttpPost]
        public ActionResult ChangeOnlineStatus(int statusId)
        {
            // The target is always the current customer's own nutritionist record; no id is taken
            // from the request.
            var onlineNt = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (onlineNt != null)
            {
                // statusId is stored unchanged. TopMenu later compares it with the Busy and
                // Available values of OnlinePractitionerAvailableStatus.
                onlineNt.AvailableStatus = statusId;
                _onlineNutritionistService.UpdateOnlineNutritionist(onlineNt);
                return Json(new
                {
                    success = true
                });
            }
            // Customers without a nutritionist record get success false, and nothing is written.
            return Json(new
            {
                success = false
            });
        }

        #endregion
    }
}
