-- Creates the tables on first start. DatabaseService sends this whole file as one command
-- after CREATE DATABASE and USE, so it holds plain statements only: no DELIMITER, no user
-- variables. Tables and columns follow the entity classes under Entity/ (their Table and
-- Column attributes; a property without a column name keeps its C# name).

SET NAMES utf8mb4;

-- ralnoTia.Entity.User.AdminList
CREATE TABLE IF NOT EXISTS `admin` (
  `id` bigint unsigned NOT NULL AUTO_INCREMENT,
  `email` varchar(255) NULL,
  `email_verified_at` timestamp NULL,
  `name` varchar(255) NULL,
  `password` varchar(255) NULL,
  `pin` varchar(45) NULL,
  `icon` varchar(245) NULL,
  `remember_token` varchar(100) NULL,
  `salt` varchar(45) NULL,
  `status` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.User.AdminAccessToken
CREATE TABLE IF NOT EXISTS `admin_access_tokens` (
  `id` bigint unsigned NOT NULL AUTO_INCREMENT,
  `abilities` text NULL,
  `name` varchar(255) NULL,
  `token` varchar(200) NULL,
  `tokenable_id` bigint unsigned NOT NULL DEFAULT 0,
  `tokenable_type` varchar(255) NULL,
  `last_used_at` timestamp NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.BatchHistories
CREATE TABLE IF NOT EXISTS `batch_histories` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `cloud_id` varchar(100) NULL,
  `version` int NOT NULL DEFAULT 1,
  `sync_status` tinyint NOT NULL DEFAULT 0,
  `amount` decimal(10,2) NOT NULL DEFAULT 0,
  `credit_card` decimal(10,2) NOT NULL DEFAULT 0,
  `tips` decimal(10,2) NOT NULL DEFAULT 0,
  `total` decimal(10,2) NOT NULL DEFAULT 0,
  `transaction` int NOT NULL DEFAULT 0,
  `operator_id` int unsigned NOT NULL DEFAULT 0,
  `station_id` int NOT NULL DEFAULT 0,
  `terminal_id` int NOT NULL DEFAULT 0,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.BatchNotifications
CREATE TABLE IF NOT EXISTS `batch_notifications` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `batch_id` int unsigned NULL,
  `code` varchar(45) NULL,
  `is_read` tinyint NULL,
  `message` text NULL,
  `Terminal_name` varchar(45) NULL,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Common.CallHistory
CREATE TABLE IF NOT EXISTS `call_history` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `line` varchar(45) NULL,
  `name` varchar(45) NULL,
  `number` varchar(45) NULL,
  `status` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Common.ClockInOutList
CREATE TABLE IF NOT EXISTS `clock_in_out` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `cloud_id` varchar(100) NULL,
  `version` int NOT NULL DEFAULT 1,
  `sync_status` tinyint NOT NULL DEFAULT 0,
  `clock_in` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `clock_out` timestamp NULL,
  `operator_id` int unsigned NOT NULL DEFAULT 0,
  `operator_name` varchar(45) NULL,
  `status` tinyint NOT NULL DEFAULT 1,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Promotions.PromotionCoupon
CREATE TABLE IF NOT EXISTS `coupons` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `coupon_number` varchar(45) NULL,
  `coupon_type` tinyint unsigned NOT NULL DEFAULT 0,
  `expire_date` timestamp NULL,
  `minimum` decimal(10,2) NULL,
  `name` varchar(45) NULL,
  `quantity` varchar(45) NULL,
  `range` varchar(100) NULL,
  `value` decimal(10,2) unsigned NULL,
  `start_date` timestamp NULL,
  `status` tinyint NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.CustomerAddress
CREATE TABLE IF NOT EXISTS `customer_address` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `pid` int unsigned NOT NULL DEFAULT 0,
  `city` varchar(45) NULL,
  `lat` varchar(45) NULL,
  `lng` varchar(45) NULL,
  `name` varchar(45) NULL,
  `email` varchar(145) NULL,
  `optional` varchar(45) NULL,
  `state` varchar(45) NULL,
  `street` varchar(45) NULL,
  `zip` varchar(45) NULL,
  `notes` varchar(245) NULL,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.Customers
CREATE TABLE IF NOT EXISTS `customers` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `city` varchar(45) NULL,
  `lat` varchar(45) NULL,
  `lng` varchar(45) NULL,
  `name` varchar(45) NULL,
  `email` varchar(145) NULL,
  `optional` varchar(45) NULL,
  `phone` varchar(45) NULL,
  `state` varchar(45) NULL,
  `street` varchar(45) NULL,
  `zip` varchar(45) NULL,
  `notes` varchar(245) NULL,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.User.DriverList
CREATE TABLE IF NOT EXISTS `driver` (
  `id` bigint unsigned NOT NULL AUTO_INCREMENT,
  `email` varchar(255) NULL,
  `email_verified_at` timestamp NULL,
  `name` varchar(255) NULL,
  `password` varchar(255) NULL,
  `phone` varchar(45) NULL,
  `salt` varchar(45) NULL,
  `status` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Common.GiftCards
CREATE TABLE IF NOT EXISTS `gift_card` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `cloud_id` varchar(100) NULL,
  `version` int NOT NULL DEFAULT 1,
  `sync_status` tinyint NOT NULL DEFAULT 0,
  `amount` decimal(10,2) NOT NULL DEFAULT 0,
  `card` varchar(45) NULL,
  `expired` date NULL,
  `name` varchar(45) NULL,
  `phone` varchar(45) NULL,
  `pin` varchar(45) NULL,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  `type` tinyint NULL,
  `status` tinyint NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Common.GiftCardHistories
CREATE TABLE IF NOT EXISTS `gift_card_history` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `cloud_id` varchar(100) NULL,
  `version` int NOT NULL DEFAULT 1,
  `sync_status` tinyint NOT NULL DEFAULT 0,
  `amount` decimal(10,2) NOT NULL DEFAULT 0,
  `price` decimal(10,2) NOT NULL DEFAULT 0,
  `balance` decimal(10,2) NOT NULL DEFAULT 0,
  `card` varchar(45) NULL,
  `card_id` int unsigned NULL,
  `order_id` int unsigned NULL,
  `payment_id` int unsigned NULL,
  `type` tinyint NULL,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  `status` tinyint NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Common.GiftCardLists
CREATE TABLE IF NOT EXISTS `gift_card_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `title` varchar(45) NULL,
  `amount` decimal(10,2) NOT NULL DEFAULT 0,
  `price` decimal(10,2) NOT NULL DEFAULT 0,
  `operator_id` int NULL,
  `status` tinyint NULL,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Common.LanguageList
CREATE TABLE IF NOT EXISTS `language_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `form_slug` tinyint unsigned NOT NULL DEFAULT 0,
  `language` int unsigned NOT NULL DEFAULT 0,
  `name` varchar(145) NULL,
  `ref_id` int unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Common.LanguageSystemKeys
CREATE TABLE IF NOT EXISTS `language_system_keys` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `title` varchar(45) NULL,
  `group` varchar(45) NULL,
  `type` varchar(45) NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Common.LanguageSystemLists
CREATE TABLE IF NOT EXISTS `language_system_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `language` int unsigned NOT NULL DEFAULT 0,
  `name` varchar(45) NULL,
  `key_id` int unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Common.Languages
CREATE TABLE IF NOT EXISTS `languages` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `sort` int NULL,
  `title` varchar(245) NULL,
  `default` tinyint NULL,
  `status` tinyint NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.LoyaltyCustomers
CREATE TABLE IF NOT EXISTS `loyalty_customers` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `cloud_id` varchar(100) NULL,
  `version` int NOT NULL DEFAULT 1,
  `sync_status` tinyint NOT NULL DEFAULT 0,
  `member_id` varchar(100) NULL,
  `name` varchar(145) NULL,
  `phone` varchar(45) NULL,
  `email` varchar(145) NULL,
  `birthday` date NULL,
  `points` decimal(10,2) NOT NULL DEFAULT 0,
  `sales_points` decimal(10,2) NOT NULL DEFAULT 0,
  `status` tinyint NOT NULL DEFAULT 0,
  `notes` varchar(245) NULL,
  `optional` varchar(245) NULL,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.LoyaltyPointsLogs
CREATE TABLE IF NOT EXISTS `loyalty_points_logs` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `customer_id` int unsigned NOT NULL DEFAULT 0,
  `order_id` int unsigned NULL,
  `trans_id` int unsigned NOT NULL DEFAULT 0,
  `point` decimal(10,2) NOT NULL DEFAULT 0,
  `cost` decimal(10,2) NULL,
  `type` tinyint NOT NULL DEFAULT 0,
  `status` tinyint NOT NULL DEFAULT 0,
  `cloud_id` varchar(100) NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.LoyaltyRules
CREATE TABLE IF NOT EXISTS `loyalty_rules` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `cloud_id` varchar(100) NULL,
  `version` int NOT NULL DEFAULT 1,
  `sync_status` tinyint NOT NULL DEFAULT 0,
  `key` varchar(45) NULL,
  `name` varchar(145) NULL,
  `discription` varchar(245) NULL,
  `data` text NULL,
  `status` tinyint NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Menus.MenuAddons
CREATE TABLE IF NOT EXISTS `menu_addons` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `sort` int NULL,
  `status` tinyint NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Menus.MenuCategories
CREATE TABLE IF NOT EXISTS `menu_categories` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `group_id` int unsigned NOT NULL DEFAULT 0,
  `name` varchar(145) NULL,
  `sort` int NULL,
  `status` tinyint NULL,
  `is_online` tinyint NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Menus.MenuCategoriesToItems
CREATE TABLE IF NOT EXISTS `menu_categories_to_items` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `category_id` int unsigned NOT NULL DEFAULT 0,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `sort` int unsigned NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Menus.MenuCategoryToModifies
CREATE TABLE IF NOT EXISTS `menu_category_to_modifies` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `category_id` int unsigned NOT NULL DEFAULT 0,
  `modify_id` int unsigned NOT NULL DEFAULT 0,
  `sort` int unsigned NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Menus.MenuCategoryToSpecialHour
CREATE TABLE IF NOT EXISTS `menu_category_to_special_hour` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `category_id` int unsigned NOT NULL DEFAULT 0,
  `special_hour_id` int unsigned NOT NULL DEFAULT 0,
  `sort` int unsigned NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Menus.MenuCourse
CREATE TABLE IF NOT EXISTS `menu_course` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `category_id` int unsigned NOT NULL DEFAULT 0,
  `sort` int NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Menus.MenuGroups
CREATE TABLE IF NOT EXISTS `menu_groups` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `bg_color` varchar(45) NULL,
  `font_color` varchar(45) NULL,
  `font_size` varchar(45) NULL,
  `font_weight` varchar(45) NULL,
  `name` varchar(45) NULL,
  `availability` text NULL,
  `sort` int NULL,
  `icon` varchar(245) NULL,
  `status` tinyint NULL,
  `is_online` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Menus.MenuItemToHappyHour
CREATE TABLE IF NOT EXISTS `menu_item_to_happy_hour` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `sort` int unsigned NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Menus.MenuItemToModifies
CREATE TABLE IF NOT EXISTS `menu_item_to_modifies` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `modify_id` int unsigned NOT NULL DEFAULT 0,
  `sort` int unsigned NOT NULL DEFAULT 0,
  `selected` tinyint NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Menus.MenuItemToPrinters
CREATE TABLE IF NOT EXISTS `menu_item_to_printers` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `printer_id` int unsigned NOT NULL DEFAULT 0,
  `sort` int unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Menus.MenuItemToSections
CREATE TABLE IF NOT EXISTS `menu_item_to_sections` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `section_id` int unsigned NOT NULL DEFAULT 0,
  `max` int unsigned NULL,
  `min` int unsigned NULL,
  `repeats` tinyint NULL,
  `sort` int unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Menus.MenuItemVariants
CREATE TABLE IF NOT EXISTS `menu_item_variants` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `name` varchar(45) NULL,
  `price` decimal(10,2) NULL,
  `extra_price` decimal(10,2) unsigned NOT NULL DEFAULT 0,
  `sort` int unsigned NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Menus.MenuItems
CREATE TABLE IF NOT EXISTS `menu_items` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `name` varchar(145) NULL,
  `bg_color` varchar(45) NULL,
  `description` varchar(245) NULL,
  `is_discountable` tinyint NULL,
  `font_color` varchar(45) NULL,
  `font_size` varchar(45) NULL,
  `font_weight` varchar(45) NULL,
  `has_variants` tinyint(4) NULL,
  `icon` varchar(245) NULL,
  `item_code` varchar(45) NULL,
  `item_type` tinyint unsigned NULL,
  `is_modifiable` tinyint NULL,
  `price` decimal(10,2) unsigned NOT NULL DEFAULT 0,
  `extra_price` decimal(10,2) unsigned NOT NULL DEFAULT 0,
  `cost` decimal(10,2) unsigned NOT NULL DEFAULT 0,
  `recommend` tinyint NULL,
  `short_words` varchar(45) NULL,
  `sort` int NULL,
  `spicy` tinyint NULL,
  `out_of_stock` tinyint NULL,
  `status` tinyint NULL,
  `tare` int NULL,
  `tax` varchar(255) NULL,
  `is_taxable` tinyint unsigned NULL,
  `is_online` tinyint NOT NULL DEFAULT 0,
  `is_force_tax` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  `menu_type` int unsigned NULL,
  `is_inventory` tinyint NOT NULL DEFAULT 0,
  `quantity` int NOT NULL DEFAULT 0,
  `force_modify` tinyint NOT NULL DEFAULT 0,
  `is_buffet` tinyint NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Menus.MenuSectionItems
CREATE TABLE IF NOT EXISTS `menu_section_items` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `section_id` int unsigned NOT NULL DEFAULT 0,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `price` decimal(10,2) NOT NULL DEFAULT 0,
  `price_active` tinyint NULL,
  `sort` int NULL,
  `status` tinyint NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Menus.MenuSectionModifies
CREATE TABLE IF NOT EXISTS `menu_section_modifies` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `section_id` int unsigned NOT NULL DEFAULT 0,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `price` decimal(10,2) NOT NULL DEFAULT 0,
  `price_active` tinyint NULL,
  `sort` int NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Menus.MenuSections
CREATE TABLE IF NOT EXISTS `menu_sections` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `bg_color` varchar(45) NULL,
  `font_color` varchar(45) NULL,
  `font_size` varchar(45) NULL,
  `font_weight` varchar(45) NULL,
  `name` varchar(45) NULL,
  `sort` int NULL,
  `notes` varchar(245) NULL,
  `status` tinyint NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Menus.ModifyCategories
CREATE TABLE IF NOT EXISTS `modify_categories` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `sort` int NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Menus.ModifyItemToPrinters
CREATE TABLE IF NOT EXISTS `modify_item_to_printers` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `printer_id` int unsigned NOT NULL DEFAULT 0,
  `sort` int unsigned NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Menus.ModifyItems
CREATE TABLE IF NOT EXISTS `modify_items` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `category_id` int unsigned NOT NULL DEFAULT 0,
  `name` varchar(145) NULL,
  `price` decimal(10,2) NOT NULL DEFAULT 0,
  `sort` int NULL,
  `print` tinyint NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OnlineOrderItems
CREATE TABLE IF NOT EXISTS `online_order_items` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OnlineOrderPayments
CREATE TABLE IF NOT EXISTS `online_order_payments` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `order_id` int unsigned NOT NULL DEFAULT 0,
  `split_id` int unsigned NOT NULL DEFAULT 0,
  `type` tinyint unsigned NOT NULL DEFAULT 0,
  `status` tinyint NOT NULL DEFAULT 0,
  `payment_method` smallint NOT NULL DEFAULT 0,
  `terminal` int NOT NULL DEFAULT 0,
  `batch_id` int unsigned NOT NULL DEFAULT 0,
  `tips` decimal(10,2) NOT NULL DEFAULT 0,
  `total` decimal(10,2) NOT NULL DEFAULT 0,
  `paid` decimal(10,2) NOT NULL DEFAULT 0,
  `change` decimal(10,2) NOT NULL DEFAULT 0,
  `approved_amount` decimal(10,2) NOT NULL DEFAULT 0,
  `auth_code` varchar(45) NULL,
  `ref_num` varchar(45) NULL,
  `card_num` varchar(45) NULL,
  `card_type` varchar(45) NULL,
  `card_holder` varchar(45) NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OnlineOrders
CREATE TABLE IF NOT EXISTS `online_orders` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `order_date` datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `payid` varchar(145) NULL,
  `subtotal` decimal(10,2) NOT NULL DEFAULT 0,
  `tax` decimal(10,2) NOT NULL DEFAULT 0,
  `tips` decimal(10,2) NOT NULL DEFAULT 0,
  `total` decimal(10,2) NOT NULL DEFAULT 0,
  `discount` decimal(10,2) NOT NULL DEFAULT 0,
  `shipping` decimal(10,2) NOT NULL DEFAULT 0,
  `cdp_total` decimal(10,2) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OrderItemRefund
CREATE TABLE IF NOT EXISTS `order_item_refund` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `order_id` int unsigned NULL,
  `refund_id` int unsigned NULL,
  `name` varchar(45) NULL,
  `item_id` int unsigned NULL,
  `order_item_id` int unsigned NULL,
  `quantity` int NULL,
  `total` decimal(10,2) NOT NULL DEFAULT 0,
  `operator_id` int unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OrderItemRefundSummary
CREATE TABLE IF NOT EXISTS `order_item_refund_summary` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `order_id` int unsigned NOT NULL DEFAULT 0,
  `payment_method` smallint NOT NULL DEFAULT 0,
  `subtotal` decimal(10,2) NOT NULL DEFAULT 0,
  `tax` decimal(10,2) NOT NULL DEFAULT 0,
  `cdp` decimal(10,2) NOT NULL DEFAULT 0,
  `total` decimal(10,2) NOT NULL DEFAULT 0,
  `notes` varchar(254) NULL,
  `operator_id` int unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OrderItemTaxs
CREATE TABLE IF NOT EXISTS `order_item_taxs` (
  `id` bigint unsigned NOT NULL AUTO_INCREMENT,
  `item_id` int unsigned NULL,
  `ref_id` int unsigned NULL,
  `tax` decimal(10,5) NULL,
  `tax_id` int unsigned NULL,
  `tax_rate` decimal(10,5) NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OrderItems
CREATE TABLE IF NOT EXISTS `order_items` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `course` int NOT NULL DEFAULT 0,
  `is_discountable` tinyint NULL,
  `discount` decimal(10,2) NOT NULL DEFAULT 0,
  `discount_tag` varchar(245) NULL,
  `discount_name` varchar(145) NULL,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `item_name` varchar(145) NULL,
  `item_type` tinyint NULL,
  `menu_type` int unsigned NULL,
  `kds_status` tinyint NULL,
  `printer` varchar(45) NULL,
  `togo` tinyint NULL,
  `notes` varchar(245) NULL,
  `order_id` int unsigned NOT NULL DEFAULT 0,
  `price` decimal(10,2) NOT NULL DEFAULT 0,
  `unit_price` decimal(10,2) NOT NULL DEFAULT 0,
  `regular_price` decimal(10,2) NULL,
  `tax` decimal(10,2) NOT NULL DEFAULT 0,
  `tax_rate` decimal(10,2) NOT NULL DEFAULT 0,
  `tax_name` varchar(45) NULL,
  `quantity` int NOT NULL DEFAULT 0,
  `scheduled_send` tinyint NOT NULL DEFAULT 0,
  `scheduled_time` timestamp NULL,
  `seat` int NULL,
  `sort` int unsigned NULL,
  `total` decimal(10,2) NOT NULL DEFAULT 0,
  `underline` tinyint NULL,
  `tax_include` tinyint NULL,
  `force_modify` tinyint NOT NULL DEFAULT 0,
  `is_buffet` tinyint NOT NULL DEFAULT 0,
  `is_force_tax` tinyint NOT NULL DEFAULT 0,
  `status` tinyint NOT NULL DEFAULT 0,
  `operator_id` int unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OrderItemAdditionals
CREATE TABLE IF NOT EXISTS `order_items_additionals` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `extra_id` int NULL,
  `item_name` varchar(145) NULL,
  `item_type` tinyint NULL,
  `item_property` tinyint NULL,
  `tag` varchar(245) NULL,
  `tag_method` tinyint NULL,
  `tag_price` decimal(10,2) NULL,
  `notes` varchar(245) NULL,
  `order_id` int unsigned NOT NULL DEFAULT 0,
  `parent_id` int unsigned NOT NULL DEFAULT 0,
  `price` decimal(10,2) NOT NULL DEFAULT 0,
  `regular_price` decimal(10,2) NULL,
  `quantity` int NOT NULL DEFAULT 0,
  `sort` int unsigned NOT NULL DEFAULT 0,
  `tax` decimal(10,2) NULL,
  `total` decimal(10,2) NOT NULL DEFAULT 0,
  `printer` varchar(45) NULL,
  `underline` tinyint unsigned NULL,
  `status` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OrderKds
CREATE TABLE IF NOT EXISTS `order_kds` (
  `id` bigint unsigned NOT NULL AUTO_INCREMENT,
  `order_type` smallint NOT NULL DEFAULT 0,
  `table` varchar(45) NULL,
  `is_callback` tinyint NULL,
  `is_deleted` tinyint NULL,
  `packer` tinyint NULL,
  `notes` varchar(255) NULL,
  `estimate` varchar(245) NULL,
  `order_id` bigint unsigned NULL,
  `priority` tinyint NULL,
  `status` tinyint NULL,
  `ticket_num` varchar(45) NULL,
  `start_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `end_at` timestamp NULL DEFAULT NULL,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OrderKdsItems
CREATE TABLE IF NOT EXISTS `order_kds_items` (
  `id` bigint unsigned NOT NULL AUTO_INCREMENT,
  `item_name` varchar(100) NULL,
  `item_price` decimal(10,2) NULL,
  `unit_price` decimal(10,2) NOT NULL DEFAULT 0,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `item_type` tinyint NULL,
  `kds_id` bigint unsigned NULL,
  `printer_id` varchar(100) NULL,
  `order_id` bigint unsigned NULL,
  `order_item_id` int unsigned NOT NULL DEFAULT 0,
  `notes` varchar(245) NULL,
  `status` tinyint NULL,
  `togo` tinyint NULL,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  `quantity` int NOT NULL DEFAULT 1,
  `course` int NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OrderKdsItemsAdditionals
CREATE TABLE IF NOT EXISTS `order_kds_items_additionals` (
  `id` bigint unsigned NOT NULL AUTO_INCREMENT,
  `item_name` varchar(100) NULL,
  `item_price` decimal(10,2) NULL,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `order_item_id` int unsigned NOT NULL DEFAULT 0,
  `item_type` tinyint NULL,
  `kds_id` bigint unsigned NULL,
  `order_id` bigint unsigned NULL,
  `parent_id` bigint unsigned NULL,
  `tag` varchar(45) NULL,
  `printer_id` varchar(100) NULL,
  `quantity` int NOT NULL DEFAULT 0,
  `status` tinyint NULL,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OrderLists
CREATE TABLE IF NOT EXISTS `order_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `cloud_id` varchar(100) NULL,
  `version` int NOT NULL DEFAULT 1,
  `sync_status` tinyint NOT NULL DEFAULT 0,
  `status` tinyint NOT NULL DEFAULT 0,
  `order_type_with_tax` tinyint NOT NULL DEFAULT 0,
  `order_platform_with_tax` tinyint NOT NULL DEFAULT 0,
  `send_status` tinyint NOT NULL DEFAULT 0,
  `payment_status` tinyint NOT NULL DEFAULT 0,
  `cdp` decimal(10,2) NOT NULL DEFAULT 0,
  `check_in` datetime NULL,
  `order_date` datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `check_out` datetime NULL,
  `customer_id` int unsigned NULL,
  `customer_tag` varchar(45) NULL,
  `customer_address` varchar(245) NULL,
  `duty_free` tinyint NOT NULL DEFAULT 0,
  `loyalty_id` int unsigned NULL,
  `notes` varchar(255) NULL,
  `private_notes` varchar(255) NULL,
  `operator_id` int unsigned NOT NULL DEFAULT 0,
  `driver` int NOT NULL DEFAULT 0,
  `order_type` smallint NOT NULL DEFAULT 0,
  `platform` int unsigned NULL,
  `seats` smallint NOT NULL DEFAULT 0,
  `server_tag` varchar(45) NULL,
  `order_discount_name` varchar(45) NULL,
  `delivery_fee` decimal(10,2) NOT NULL DEFAULT 0,
  `service_fee` decimal(10,2) NOT NULL DEFAULT 0,
  `subtotal` decimal(10,2) NOT NULL DEFAULT 0,
  `table_id` int unsigned NULL,
  `table_tag` varchar(45) NULL,
  `estimate` varchar(245) NULL,
  `zone` int NULL,
  `tax` decimal(10,2) NOT NULL DEFAULT 0,
  `tax_name` varchar(45) NULL,
  `ticket_num` varchar(45) NULL,
  `tips` decimal(10,2) NOT NULL DEFAULT 0,
  `gratuity` decimal(10,2) NOT NULL DEFAULT 0,
  `is_manual_gratuity` tinyint NOT NULL DEFAULT 0,
  `total` decimal(10,2) NOT NULL DEFAULT 0,
  `order_discount` decimal(10,2) NOT NULL DEFAULT 0,
  `order_discount_tag` varchar(245) NULL,
  `item_discount` decimal(10,2) NOT NULL DEFAULT 0,
  `station` varchar(45) NULL,
  `station_id` int unsigned NOT NULL DEFAULT 0,
  `shift_id` int unsigned NOT NULL DEFAULT 0,
  `checklist` tinyint NOT NULL DEFAULT 0,
  `is_split` tinyint NOT NULL DEFAULT 0,
  `is_pickup` tinyint NOT NULL DEFAULT 0,
  `is_syncronized` tinyint NOT NULL DEFAULT 0,
  `is_daldetro_syncronized` tinyint NOT NULL DEFAULT 0,
  `is_archive` tinyint NOT NULL DEFAULT 0,
  `selected` tinyint NOT NULL DEFAULT 0,
  `print` tinyint NOT NULL DEFAULT 0,
  `packer` tinyint NOT NULL DEFAULT 0,
  `locked` varchar(20) NULL,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OrderPaymentSignatures
CREATE TABLE IF NOT EXISTS `order_payment_signatures` (
  `id` varchar(45) NOT NULL,
  `transaction_id` int unsigned NULL,
  `signature` longtext NULL,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OrderPayments
CREATE TABLE IF NOT EXISTS `order_payments` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `version` int NOT NULL DEFAULT 1,
  `sync_status` tinyint NOT NULL DEFAULT 0,
  `cdp` decimal(10,2) NOT NULL DEFAULT 0,
  `delivery_fee` decimal(10,2) NOT NULL DEFAULT 0,
  `discount` decimal(10,2) NOT NULL DEFAULT 0,
  `discount_tag` varchar(45) NULL,
  `notes` varchar(245) NULL,
  `operator_id` int unsigned NULL,
  `server_id` int unsigned NULL,
  `station` int NULL,
  `terminal` int NOT NULL DEFAULT 0,
  `transaction_group_id` bigint unsigned NOT NULL DEFAULT 0,
  `order_id` int unsigned NOT NULL DEFAULT 0,
  `table_id` int unsigned NOT NULL DEFAULT 0,
  `split_id` int unsigned NOT NULL DEFAULT 0,
  `shift_id` int unsigned NOT NULL DEFAULT 0,
  `payment_method` smallint NOT NULL DEFAULT 0,
  `extral_type` smallint NOT NULL DEFAULT 0,
  `service_fee` decimal(10,2) NULL,
  `type` tinyint unsigned NOT NULL DEFAULT 0,
  `status` tinyint NOT NULL DEFAULT 0,
  `tax` decimal(10,2) NOT NULL DEFAULT 0,
  `tips` decimal(10,2) NOT NULL DEFAULT 0,
  `gratuity` decimal(10,2) NOT NULL DEFAULT 0,
  `total` decimal(10,2) NOT NULL DEFAULT 0,
  `paid` decimal(10,2) NOT NULL DEFAULT 0,
  `change` decimal(10,2) NOT NULL DEFAULT 0,
  `batch_id` int unsigned NOT NULL DEFAULT 0,
  `auth_code` varchar(45) NULL,
  `ref_num` varchar(45) NULL,
  `ecr_ref_num` varchar(45) NULL,
  `card_num` varchar(45) NULL,
  `card_type` varchar(45) NULL,
  `card_holder` varchar(45) NULL,
  `card_tag` text NULL,
  `is_archive` tinyint NOT NULL DEFAULT 0,
  `approved_amount` decimal(10,2) NOT NULL DEFAULT 0,
  `signature` varchar(245) NULL,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OrderQueuesLists
CREATE TABLE IF NOT EXISTS `order_queues` (
  `id` bigint unsigned NOT NULL AUTO_INCREMENT,
  `order_id` bigint unsigned NOT NULL DEFAULT 0,
  `displayer_id` int unsigned NOT NULL DEFAULT 0,
  `ticket_num` varchar(45) NULL,
  `status` tinyint NULL,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OrderSchedule
CREATE TABLE IF NOT EXISTS `order_schedule` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `schedule_time` timestamp NULL,
  `data` text NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OrderScheduled
CREATE TABLE IF NOT EXISTS `order_scheduled` (
  `order_id` int unsigned NOT NULL,
  `status` tinyint NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`order_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OrderSplitItemLists
CREATE TABLE IF NOT EXISTS `order_split_items` (
  `order_id` int unsigned NOT NULL,
  `order_item_id` int unsigned NOT NULL,
  `split_id` int unsigned NOT NULL,
  `split_total` int unsigned NULL,
  `quantity` int NOT NULL DEFAULT 0,
  `amount` decimal(10,2) NULL,
  `tax_name` varchar(45) NULL,
  `type` tinyint NULL,
  `splits` int unsigned NULL,
  `status` tinyint NULL,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`order_id`, `order_item_id`, `split_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OrderSplitLists
CREATE TABLE IF NOT EXISTS `order_split_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `order_id` int unsigned NOT NULL DEFAULT 0,
  `amount` decimal(10,2) NOT NULL DEFAULT 0,
  `tips` decimal(10,2) NOT NULL DEFAULT 0,
  `status` tinyint NOT NULL DEFAULT 0,
  `item_split` tinyint NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OrderThirdpartyPayments
CREATE TABLE IF NOT EXISTS `order_thirdparty_payments` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `order_id` int unsigned NOT NULL DEFAULT 0,
  `payment_id` int unsigned NOT NULL DEFAULT 0,
  `split_id` int unsigned NOT NULL DEFAULT 0,
  `amount` decimal(10,2) NOT NULL DEFAULT 0,
  `reference_id` varchar(145) NULL,
  `response_data` text NULL,
  `status` tinyint NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.OrderVoidLists
CREATE TABLE IF NOT EXISTS `order_void_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `cloud_id` varchar(100) NULL,
  `version` int NOT NULL DEFAULT 1,
  `sync_status` tinyint NOT NULL DEFAULT 0,
  `type` tinyint NULL,
  `order_id` int unsigned NOT NULL DEFAULT 0,
  `order_item_id` int unsigned NOT NULL DEFAULT 0,
  `item_id` int unsigned NOT NULL DEFAULT 0,
  `quantity` int NOT NULL DEFAULT 0,
  `operator_id` int unsigned NULL,
  `notes` varchar(245) NULL,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.PaymentRefundLists
CREATE TABLE IF NOT EXISTS `payment_refund_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `order_id` int unsigned NOT NULL DEFAULT 0,
  `payment_id` int unsigned NOT NULL DEFAULT 0,
  `payment_method` smallint NOT NULL DEFAULT 0,
  `station` int NULL,
  `operator_id` int unsigned NULL,
  `approved_amount` decimal(10,2) NOT NULL DEFAULT 0,
  `auth_code` varchar(45) NULL,
  `card_num` varchar(45) NULL,
  `card_type` varchar(45) NULL,
  `ref_num` varchar(45) NULL,
  `notes` varchar(245) NULL,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Order.PaymentVoidLists
CREATE TABLE IF NOT EXISTS `payment_void_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `payment_id` int unsigned NOT NULL DEFAULT 0,
  `payment_method` smallint NOT NULL DEFAULT 0,
  `station` int NULL,
  `operator_id` int unsigned NULL,
  `approved_amount` decimal(10,2) NOT NULL DEFAULT 0,
  `auth_code` varchar(45) NULL,
  `card_num` varchar(45) NULL,
  `card_type` varchar(45) NULL,
  `ref_num` varchar(45) NULL,
  `notes` varchar(245) NULL,
  `status` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.User.PersonalAccessToken
CREATE TABLE IF NOT EXISTS `personal_access_tokens` (
  `id` bigint unsigned NOT NULL AUTO_INCREMENT,
  `abilities` text NULL,
  `name` varchar(255) NULL,
  `token` varchar(200) NULL,
  `tokenable_id` bigint unsigned NOT NULL DEFAULT 0,
  `tokenable_type` varchar(255) NULL,
  `last_used_at` timestamp NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Common.PlatformLists
CREATE TABLE IF NOT EXISTS `platform_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `cloud_id` varchar(100) NULL,
  `version` int NOT NULL DEFAULT 1,
  `sync_status` tinyint NOT NULL DEFAULT 0,
  `name` varchar(45) NULL,
  `duty_free` tinyint NULL,
  `notes` varchar(245) NULL,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Promotions.PromotionHappyHour
CREATE TABLE IF NOT EXISTS `promotion_happy_hour_list` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `type` tinyint NOT NULL DEFAULT 0,
  `title` varchar(45) NULL,
  `options` varchar(45) NULL,
  `rate` varchar(45) NULL,
  `start_time` time NULL,
  `end_time` time NULL,
  `sort` int unsigned NULL,
  `status` tinyint NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Promotions.PromotionSpecialHour
CREATE TABLE IF NOT EXISTS `promotion_special_hour_list` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `type` tinyint NOT NULL DEFAULT 0,
  `title` varchar(45) NULL,
  `options` varchar(45) NULL,
  `rate` varchar(45) NULL,
  `start_time` time NULL,
  `end_time` time NULL,
  `sort` int unsigned NULL,
  `status` tinyint NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Common.Reservation
CREATE TABLE IF NOT EXISTS `reservation` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `adult` smallint NULL,
  `children` smallint NULL,
  `highchair` smallint NULL,
  `name` varchar(100) NULL,
  `notes` varchar(245) NULL,
  `phone` varchar(45) NULL,
  `reserve_time` datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `wheelchair` smallint NULL,
  `status` smallint NOT NULL DEFAULT 1,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingCashDrawerLists
CREATE TABLE IF NOT EXISTS `setting_cash_drawer_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `printer` int unsigned NOT NULL DEFAULT 0,
  `sort` int NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingCashHistory
CREATE TABLE IF NOT EXISTS `setting_cash_history` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `type` tinyint NOT NULL DEFAULT 0,
  `amount` decimal(10,2) NOT NULL DEFAULT 0,
  `notes` varchar(245) NULL,
  `pay_to` varchar(145) NULL,
  `operator_id` int unsigned NOT NULL DEFAULT 0,
  `station_id` int unsigned NOT NULL DEFAULT 0,
  `transaction_group_id` bigint unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingConfigLists
CREATE TABLE IF NOT EXISTS `setting_config_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `sort` int NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingConfigOptions
CREATE TABLE IF NOT EXISTS `setting_config_options` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `title` varchar(145) NULL,
  `option` varchar(245) NULL,
  `value` text NULL,
  `status` tinyint NULL,
  `sort` int NULL,
  `type` tinyint NULL DEFAULT NULL,
  `parent_id` int unsigned NULL DEFAULT NULL,
  PRIMARY KEY (`id`),
  UNIQUE KEY `uk_title` (`title`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingDiscountLists
CREATE TABLE IF NOT EXISTS `setting_discount_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `sort` int NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingDistanceFee
CREATE TABLE IF NOT EXISTS `setting_distance_fee` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingGratuityFee
CREATE TABLE IF NOT EXISTS `setting_gratuity_fee` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingMenuType
CREATE TABLE IF NOT EXISTS `setting_menu_type` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `title` varchar(45) NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingPrinterFormats
CREATE TABLE IF NOT EXISTS `setting_printer_formats` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `parent_id` int unsigned NOT NULL DEFAULT 0,
  `type` varchar(45) NULL,
  `notes` varchar(245) NULL,
  `alignment` int NOT NULL DEFAULT 0,
  `fontsize` int NOT NULL DEFAULT 0,
  `fontstyle` int NOT NULL DEFAULT 0,
  `width` float NOT NULL DEFAULT 0,
  `offset` float NOT NULL DEFAULT 0,
  `height` float NOT NULL DEFAULT 0,
  `sort` int NULL,
  `status` tinyint NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingPrinterLists
CREATE TABLE IF NOT EXISTS `setting_printer_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `title` varchar(45) NULL,
  `printer_name` varchar(145) NULL,
  `model` varchar(45) NULL,
  `paper_size` int NOT NULL DEFAULT 0,
  `paper_height` int NOT NULL DEFAULT 0,
  `type` tinyint unsigned NOT NULL DEFAULT 0,
  `com_type` tinyint NOT NULL DEFAULT 0,
  `package` varchar(245) NULL,
  `format_id` int unsigned NULL,
  `sort` int NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingPrinterTemplates
CREATE TABLE IF NOT EXISTS `setting_printer_templates` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `title` varchar(45) NULL,
  `separate` tinyint NOT NULL DEFAULT 0,
  `copies` int NOT NULL DEFAULT 1,
  `language` varchar(45) NULL DEFAULT '1',
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingScreenImages
CREATE TABLE IF NOT EXISTS `setting_screen_images` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `sort` int NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingServiceFee
CREATE TABLE IF NOT EXISTS `setting_service_fee` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingStationLists
CREATE TABLE IF NOT EXISTS `setting_station_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `caller_id` tinyint NULL,
  `is_menu_pagination` tinyint NULL,
  `cash_drawer` int unsigned NOT NULL DEFAULT 0,
  `name` varchar(45) NULL,
  `receipt_printer` int unsigned NULL,
  `checklist_printer` int unsigned NULL,
  `serial_number` varchar(145) NULL,
  `payment_method` varchar(245) NULL,
  `dashboard` varchar(245) NULL,
  `is_master` tinyint NULL,
  `takeorder` varchar(245) NULL,
  `order_displayer` varchar(245) NULL,
  `terminal` int unsigned NULL,
  `payment_template` int unsigned NULL,
  `checklist_template` int unsigned NULL,
  `sort` int unsigned NULL,
  `modify_list_col` smallint NOT NULL DEFAULT 5,
  `modify_col` smallint NOT NULL DEFAULT 5,
  `modify_row` smallint NOT NULL DEFAULT 5,
  `item_col` smallint NOT NULL DEFAULT 5,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingStationListsToMenuCategory
CREATE TABLE IF NOT EXISTS `setting_station_lists_to_menu_category` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `station_id` int unsigned NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingStationOptions
CREATE TABLE IF NOT EXISTS `setting_station_options` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `station_id` int unsigned NOT NULL DEFAULT 0,
  `sort` int NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingTaxLists
CREATE TABLE IF NOT EXISTS `setting_tax_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `name` varchar(45) NULL,
  `rate` varchar(45) NULL,
  `scope` varchar(145) NULL,
  `sort` int unsigned NULL,
  `tax_include` tinyint NULL,
  `status` tinyint NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingTerminalLists
CREATE TABLE IF NOT EXISTS `setting_terminal_lists` (
  `id` int NOT NULL AUTO_INCREMENT,
  `additional` varchar(45) NULL,
  `communication_type` varchar(45) NULL,
  `ip` varchar(45) NULL,
  `serial_port` varchar(45) NULL,
  `baud_rate` varchar(45) NULL,
  `time_out` varchar(45) NULL,
  `manufacturer` varchar(45) NULL,
  `model` varchar(45) NULL,
  `name` varchar(45) NULL,
  `mid` varchar(100) NULL,
  `is_screen_pinpad` tinyint(4) NULL,
  `is_auto_print_after_batch` tinyint(4) NULL,
  `pinpad_signature` tinyint(4) NULL,
  `pinpad_tip_adjustment` tinyint(4) NULL,
  `port` varchar(45) NULL,
  `format_id` int unsigned NULL,
  `sort` int NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingTickets
CREATE TABLE IF NOT EXISTS `setting_tickets` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `current_number` int unsigned NOT NULL DEFAULT 0,
  `init_number` int unsigned NOT NULL DEFAULT 0,
  `roll_over` int unsigned NOT NULL DEFAULT 0,
  `reset_time` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `batch_time` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `is_crossing` tinyint NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingTipsExtraLists
CREATE TABLE IF NOT EXISTS `setting_tips_extra_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `sort` int NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingTipsLists
CREATE TABLE IF NOT EXISTS `setting_tips_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `sort` int NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Setting.SettingVirtualCredit
CREATE TABLE IF NOT EXISTS `setting_virtual_credit` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `title` varchar(45) NULL,
  `status` tinyint NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Common.ShiftLists
CREATE TABLE IF NOT EXISTS `shift_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `cash` decimal(10,2) NULL,
  `credit` decimal(10,2) NULL,
  `ebt` decimal(10,2) NULL,
  `operator_id` int unsigned NOT NULL DEFAULT 0,
  `station_id` int unsigned NOT NULL DEFAULT 0,
  `status` tinyint NULL,
  `tax` decimal(10,2) NULL,
  `total` decimal(10,2) NULL,
  `created_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Sync.SyncRecord
CREATE TABLE IF NOT EXISTS `sync_record` (
  `id` varchar(36) NOT NULL,
  `entity_id` varchar(36) NULL,
  `entity_type` varchar(50) NULL,
  `operation` tinyint NOT NULL DEFAULT 0,
  `status` tinyint NOT NULL DEFAULT 0,
  `attempt_count` int NOT NULL DEFAULT 0,
  `error_message` varchar(500) NULL,
  `processed_at` datetime NULL,
  `cloud_id` varchar(100) NULL,
  `payload` text NULL,
  `idempotency_key` varchar(255) NULL,
  `created_at` datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.SystemSetting.SystemButtonCustomActionLists
CREATE TABLE IF NOT EXISTS `system_button_custom_action` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `background` varchar(45) NULL,
  `font_color` varchar(45) NULL,
  `font_size` smallint NULL,
  `icon` varchar(145) NULL,
  `permission` varchar(45) NULL,
  `slug_key` varchar(45) NULL,
  `sort` int NULL,
  `url` varchar(145) NULL,
  `status` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists
CREATE TABLE IF NOT EXISTS `system_button_custom_operation` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `cloud_id` varchar(100) NULL,
  `version` int NOT NULL DEFAULT 1,
  `sync_status` tinyint NOT NULL DEFAULT 0,
  `background` varchar(45) NULL,
  `font_color` varchar(45) NULL,
  `font_size` smallint NULL,
  `icon` varchar(145) NULL,
  `permission` varchar(45) NULL,
  `slug_key` varchar(45) NULL,
  `sort` int NULL,
  `url` varchar(145) NULL,
  `status` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.SystemSetting.SystemCloudSettings
CREATE TABLE IF NOT EXISTS `system_cloud_settings` (
  `id` int NOT NULL AUTO_INCREMENT,
  `cloud_sync_enabled` tinyint(1) NOT NULL DEFAULT 0,
  `merchant_id` varchar(100) NULL,
  `store_id` varchar(100) NULL,
  `jwt_token` varchar(1000) NULL,
  `access_token` varchar(1000) NULL,
  `connected_components` text NULL,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.SystemSetting.SystemDashboardLists
CREATE TABLE IF NOT EXISTS `system_dashboard_lists` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `cloud_id` varchar(100) NULL,
  `version` int NOT NULL DEFAULT 1,
  `sync_status` tinyint NOT NULL DEFAULT 0,
  `background` varchar(45) NULL,
  `font_color` varchar(45) NULL,
  `font_size` smallint NULL,
  `icon` varchar(145) NULL,
  `permission` varchar(45) NULL,
  `slug_key` varchar(45) NULL,
  `sort` int NULL,
  `url` varchar(145) NULL,
  `status` tinyint NOT NULL DEFAULT 0,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.SystemSetting.SystemOrderType
CREATE TABLE IF NOT EXISTS `system_order_type` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `cloud_id` varchar(100) NULL,
  `version` int NOT NULL DEFAULT 1,
  `sync_status` tinyint NOT NULL DEFAULT 0,
  `type` tinyint NULL,
  `duty_free` tinyint NULL,
  `notes` varchar(245) NULL,
  `scope` varchar(145) NOT NULL DEFAULT '0',
  `is_print` tinyint NOT NULL DEFAULT 0,
  `slug` varchar(45) NULL,
  `sort` int NULL,
  `status` tinyint NULL,
  `title` varchar(45) NULL,
  `is_ignore` tinyint NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.SystemSetting.SystemOrderTypeToMenuCategory
CREATE TABLE IF NOT EXISTS `system_order_type_to_menu_category` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `cloud_id` varchar(100) NULL,
  `version` int NOT NULL DEFAULT 1,
  `sync_status` tinyint NOT NULL DEFAULT 0,
  `category_id` int unsigned NOT NULL DEFAULT 0,
  `order_type_id` int unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.SystemSetting.SystemPermissions
CREATE TABLE IF NOT EXISTS `system_permissions` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `cloud_id` varchar(100) NULL,
  `version` int NOT NULL DEFAULT 1,
  `sync_status` tinyint NOT NULL DEFAULT 0,
  `cid` int NOT NULL DEFAULT 0,
  `group` tinyint unsigned NOT NULL DEFAULT 0,
  `http_method` varchar(255) NULL,
  `http_path` text NULL,
  `name` varchar(50) NULL,
  `slug` varchar(50) NULL,
  `sort` int NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.SystemSetting.SystemRolePermissions
CREATE TABLE IF NOT EXISTS `system_role_permissions` (
  `role_id` int NOT NULL DEFAULT 0,
  `permission_id` int NOT NULL DEFAULT 0,
  `http_method` varchar(255) NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.SystemSetting.SystemRoleUsers
CREATE TABLE IF NOT EXISTS `system_role_users` (
  `role_id` int NOT NULL DEFAULT 0,
  `user_id` int unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.SystemSetting.SystemRoles
CREATE TABLE IF NOT EXISTS `system_roles` (
  `id` int NOT NULL AUTO_INCREMENT,
  `name` varchar(50) NULL,
  `slug` varchar(50) NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.SystemSetting.SystemThirdPartyPayments
CREATE TABLE IF NOT EXISTS `system_third_party_payments` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `cloud_id` varchar(100) NULL,
  `version` int NOT NULL DEFAULT 1,
  `sync_status` tinyint NOT NULL DEFAULT 0,
  `api` varchar(245) NULL,
  `notes` varchar(45) NULL,
  `parameters` text NULL,
  `status` tinyint NULL,
  `title` varchar(45) NULL,
  `key` varchar(45) NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.SystemSetting.SystemUserPermissions
CREATE TABLE IF NOT EXISTS `system_user_permissions` (
  `permission_id` int NOT NULL DEFAULT 0,
  `user_id` int NOT NULL DEFAULT 0,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.SystemSetting.SystemVoidNotes
CREATE TABLE IF NOT EXISTS `system_void_notes` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `cloud_id` varchar(100) NULL,
  `version` int NOT NULL DEFAULT 1,
  `sync_status` tinyint NOT NULL DEFAULT 0,
  `note` varchar(245) NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.User.UserList
CREATE TABLE IF NOT EXISTS `users` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `email` varchar(255) NULL,
  `email_verified_at` timestamp NULL,
  `name` varchar(255) NULL,
  `password` varchar(255) NULL,
  `pin` varchar(45) NULL,
  `icon` varchar(245) NULL,
  `punch` int unsigned NOT NULL DEFAULT 0,
  `remember_token` varchar(100) NULL,
  `barcode` varchar(45) NULL,
  `salt` varchar(45) NULL,
  `status` tinyint NOT NULL DEFAULT 1,
  `sort` int unsigned NULL,
  `punch_time` time NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Tables.ZoneTableReserve
CREATE TABLE IF NOT EXISTS `zone_table_reserve` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `start_time` timestamp NULL,
  `end_time` timestamp NULL,
  `notes` varchar(245) NULL,
  `status` tinyint NULL,
  `table_id` int unsigned NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Tables.ZoneTables
CREATE TABLE IF NOT EXISTS `zone_tables` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `background` varchar(45) NULL,
  `bg_color` varchar(45) NULL,
  `font_color` varchar(45) NULL,
  `height` float unsigned NULL,
  `is_decoration` tinyint unsigned NULL,
  `name` varchar(45) NULL,
  `position_x` double NULL,
  `position_y` double NULL,
  `seats` tinyint unsigned NULL,
  `shape` varchar(45) NULL,
  `merge_key` varchar(45) NULL,
  `width` float unsigned NULL,
  `zone_id` int unsigned NULL,
  `table_status` tinyint unsigned NOT NULL DEFAULT 0,
  `status` tinyint unsigned NOT NULL DEFAULT 0,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- ralnoTia.Entity.Tables.Zones
CREATE TABLE IF NOT EXISTS `zones` (
  `id` int unsigned NOT NULL AUTO_INCREMENT,
  `background` varchar(45) NULL,
  `bg_color` varchar(45) NULL,
  `font_color` varchar(45) NULL,
  `height` float NULL,
  `name` varchar(45) NULL,
  `sort` int unsigned NOT NULL DEFAULT 0,
  `status` tinyint NULL,
  `width` float NULL,
  `created_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP,
  `updated_at` timestamp NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- Rows the start and the jobs read -------------------------------------------------------------

-- Version table of the dated scripts (DataUpdateService creates it the same way if missing).
CREATE TABLE IF NOT EXISTS `migration_updates` (
  `Id` INT AUTO_INCREMENT PRIMARY KEY,
  `ScriptName` VARCHAR(255) NOT NULL,
  `AppliedOn` DATETIME NOT NULL,
  `Status` VARCHAR(20) NOT NULL,
  `Logs` TEXT
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- The ticket counter (ServiceSetup.InitTickets, AutoBatch): next reset and batch at 04:00 tomorrow.
INSERT INTO `setting_tickets` (`id`, `current_number`, `init_number`, `roll_over`, `reset_time`, `batch_time`, `is_crossing`)
VALUES (1, 0, 1, 999, TIMESTAMP(CURDATE() + INTERVAL 1 DAY, '04:00:00'), TIMESTAMP(CURDATE() + INTERVAL 1 DAY, '04:00:00'), 0);

-- The master station (AutoBatch reads the station with is_master = 1).
INSERT INTO `setting_station_lists` (`id`, `name`, `is_master`, `cash_drawer`, `sort`, `modify_list_col`, `modify_col`, `modify_row`, `item_col`)
VALUES (1, 'Master', 1, 0, 1, 5, 5, 5, 5);

-- Cloud sync off (ServiceSetup, the route constructors and the sync clients read the first row).
INSERT INTO `system_cloud_settings` (`id`, `cloud_sync_enabled`, `connected_components`) VALUES (1, 0, '[]');

INSERT INTO `languages` (`id`, `sort`, `title`, `default`, `status`) VALUES (1, 1, 'English', 1, 1);

INSERT INTO `system_order_type` (`id`, `type`, `scope`, `title`, `slug`, `sort`, `status`) VALUES
  (1, 1, 1, 'Dine In', 'dine_in', 1, 1),
  (2, 2, 2, 'To Go', 'to_go', 2, 1),
  (3, 3, 3, 'Pick Up', 'pick_up', 3, 1),
  (4, 4, 4, 'Delivery', 'delivery', 4, 1),
  (5, 5, 5, 'Walk In', 'walk_in', 5, 1);

-- Print templates the options below and ItemRefundTemplate (by title) point at.
INSERT INTO `setting_printer_templates` (`id`, `title`) VALUES (1, 'Default'), (2, 'Item Refund');

-- Store options, looked up by title (SettingListCache.Rest needs CDP; the print templates read
-- the counts and template ids through .Value without a check). All switches off.
INSERT INTO `setting_config_lists` (`id`, `sort`) VALUES (1, 1);
INSERT INTO `setting_config_options` (`title`, `option`, `value`, `status`, `sort`, `type`, `parent_id`) VALUES
  ('CDP', 'false', '0', 0, 1, 1, 1),
  ('isCashOnHand', NULL, NULL, 0, 2, 1, 1),
  ('deliveryfeeforindividual', NULL, NULL, 0, 3, 1, 1),
  ('gratuityforindividual', NULL, NULL, 0, 4, 1, 1),
  ('checkList', NULL, '', 0, 5, 1, 1),
  ('checklistItemIncrement', NULL, NULL, 0, 6, 1, 1),
  ('packerItemIncrement', NULL, NULL, 0, 7, 1, 1),
  ('printVoidPacker', NULL, NULL, 0, 8, 1, 1),
  ('auto-packer-reprint', NULL, NULL, 0, 9, 1, 1),
  ('receiptList', NULL, '', 0, 10, 1, 1),
  ('dineInCount', NULL, '0', 0, 11, 1, 1),
  ('toGoCount', NULL, '0', 0, 12, 1, 1),
  ('pickUpCount', NULL, '0', 0, 13, 1, 1),
  ('deliveryCount', NULL, '0', 0, 14, 1, 1),
  ('walkInCount', NULL, '0', 0, 15, 1, 1),
  ('refund', NULL, '1', 0, 16, 1, 1),
  ('voidOrder', NULL, '1', 0, 17, 1, 1),
  ('voidItem', NULL, '1', 0, 18, 1, 1),
  ('voidPayment', NULL, '1', 0, 19, 1, 1),
  ('AutoPrintAfterBatch', NULL, NULL, 0, 20, 1, 1),
  ('SendToKitchenDelay', NULL, '0', 0, 21, 1, 1),
  ('Sort Alphabetically', NULL, NULL, 0, 22, 1, 1),
  ('happyHour', NULL, NULL, 0, 23, 1, 1),
  ('ignorepaymentmethod', NULL, '', 0, 24, 1, 1);
