/*
 * Maps subscription plans between entity and view model. Toward the view, it copies the plan
 * fields and turns each feature config into a feature view model chosen by the feature type's
 * name. Toward the entity, it builds a new SubscriptionPlan from the plain fields only.
 */
using System;
using System.Linq;
using LANBERO.Subscriptions.Plans.Providers.Mappers.Interfaces;
using LANBERO.Subscriptions.Plans.SQL.Entities;
using LANBERO.Subscriptions.Plans.ViewModels;

namespace LANBERO.Subscriptions.Plans.Providers.Mappers
{
    public class PlanViewModelMapper : IPlanViewModelMapper
    {
        public PlanViewModelMapper()
        {
        }

        public PlanViewModel Map(SubscriptionPlan model, PlanViewModel view)
        {
            // Check if view is not null, otherwise create a new instance
            view = view ?? new PlanViewModel();

            // Map properties from model to view
            view.Id = model.Id;
            view.Description = model.PlanDescription;
            view.PlanName = model.PlanName;
            view.IsPublic = model.IsPublic;
            view.IsRecommended = model.IsRecommended;
            view.MonthlyPrice = model.MonthlyPrice;
            view.PlanCode = model.PlanCode;
            view.Version = model.Version;

            // A null Features collection leaves the view's features untouched.
            if (model.Features != null)
                foreach (var feature in model.Features)
                {
                    // Dispatch is on the FeatureType name string, so a name other than the two
                    // handled ones falls to the default branch and that feature is left out of the
                    // view.
                    switch (feature.FeatureType.Name)
                    {
                        case "Access":
                            // A feature named Access that is not an AccessFeatureConfig is
                            // skipped, since the access level can only be read from that class.
                            if (feature is not AccessFeatureConfig access) break;

                            // Features are appended, so mapping onto a view that already holds
                            // features adds to them rather than replacing them.
                            view.Features.Add(new AccessConfigViewModel
                            {
                                FeatureTitle = feature.FeatureTitle,
                                FeatureType = feature.FeatureType,
                                Resource = feature.Resource,
                                AccessLevel = access.AccessLevel
                            });
                            break;

                        case "Limits":
                            if (feature is LimitsFeatureConfig limit)
                            {
                                view.Features.Add(new LimitConfigViewModel
                                {
                                    FeatureTitle = feature.FeatureTitle,
                                    FeatureType = feature.FeatureType,
                                    Resource = feature.Resource,
                                    MaximumLimit = limit.MaximumLimit
                                });
                            }
                            break;

                        default: break;
                    }
                }

            return view;
        }

        public PlanViewModel Map(SubscriptionPlan model) => Map(model, null);

        /// <summary>
        /// Id and Features are not copied, so the result carries only the descriptive, visibility
        /// and pricing fields.
        /// </summary>
        public SubscriptionPlan Map(PlanViewModel view)
        {
            // Map properties from view to model
            var model = new SubscriptionPlan
            {
                PlanName = view.PlanName,
                PlanDescription = view.Description,
                PlanCode = view.PlanCode,
                MonthlyPrice = view.MonthlyPrice,
                IsPublic = view.IsPublic,
                IsRecommended = view.IsRecommended,
                Version = view.Version,
            };

            return model;
        }
    }
}
