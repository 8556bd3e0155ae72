/*
 * Builds the fixed set of game orders. Each order is an OrderData holding the client's messages,
 * the files, links or login sessions to inspect, the evidence facts that can be collected, the ids
 * of the facts the report requires, and an ordered list of objectives. Create() returns all twelve
 * orders in a fixed sequence, and Create(kind) rebuilds a single one. Three helpers, FileOrder,
 * LinkOrder and AccountOrder, derive facts, required ids and goals from the items they are given;
 * the tutorial, delivery, workshop, portfolio and studio orders are written out by hand. Ids are
 * plain strings that have to match between the items, the facts and the goal targets inside one
 * order. Every factory allocates new lists and objects on each call, so two calls never share an
 * instance.
 */
using System.Collections.Generic;

namespace FixOS.Data
{
    public static class DefaultOrders
    {
        /// <summary>
        /// Only these four ids are exposed as public constants. The other eight orders carry their
        /// ids as literals inside their own factories.
        /// </summary>
        public const string TutorialId = "tutorial";
        public const string DeliveryId = "delivery";
        public const string WorkshopId = "workshop";
        public const string PortfolioId = "portfolio";

        /// <summary>
        /// A two-file order handed to FileOrder, which turns each file into one required fact and
        /// four goals. That gives two facts and eight goals here, with the conclusion
        /// NoKnownThreats passed straight through.
        /// </summary>
        private static OrderData CreateResume()
        {
            const string id = "resume";
            const string title = "Резюме от кандидата";
            const string client = "Наташа";
            const string avatar = "artist";

            // These file ids become prefixes of the derived fact ids, giving resume_pdf_analysis
            // and samples_analysis.
            List<FileData> files = new List<FileData>
            {
                new FileData("resume_pdf", "резюме.pdf", FileKind.Document,
                    "Обычный PDF с опытом работы и контактами.",
                    "Документ не запускает программы и не обращается к сохранённым паролям. Известных угроз не обнаружено.",
                    false, false),
                new FileData("samples", "примеры_работ.zip", FileKind.Archive,
                    "Внутри изображения PNG и JPG. Исполняемых файлов нет.",
                    "Архив содержит только изображения. Известных угроз не обнаружено.", false, false)
            };

            // After the kind come day, reward, experience and duration in FileOrder's parameter
            // order: day 2, reward 210, experience 35, duration 420.
            return FileOrder(id, title, client, avatar, OrderKind.Resume, 2, 210, 35, 420,
                "Кандидат прислал резюме и примеры работ. Можно их открывать?",
                "Здравствуйте! Ищу помощника в студию. Кандидат прислал резюме и архив с работами. После вчерашних историй уже боюсь открывать вложения. Посмотрите, пожалуйста. Если всё нормально, мне нужны оба файла.",
                "Спасибо! Значит, зря переживала. Позову человека на собеседование.", files,
                ReportConclusion.NoKnownThreats);
        }

        /// <summary>
        /// One file is constructed with both boolean flags true and the other with both false.
        /// FileOrder treats them differently only through IsDangerous, which picks the label
        /// prefix, the last goal and the app for that goal.
        /// </summary>
        private static OrderData CreateInvoice()
        {
            const string id = "invoice";
            const string title = "Счёт от нового поставщика";
            const string client = "Игорь";
            const string avatar = "workshop_owner";
            List<FileData> files = new List<FileData>
            {
                new FileData("bill", "счёт.pdf.exe", FileKind.Application,
                    "Двойное расширение: фактический тип — приложение, а не документ.",
                    "Программа пытается прочитать пароли браузера и отправить их на внешний сервер.", true, true),
                new FileData("table", "заказ.csv", FileKind.Document, "Таблица с материалами и количеством.",
                    "Обычный текстовый файл. Известных угроз не обнаружено.", false, false)
            };
            // Day 2, reward 260, experience 45, duration 480, conclusion DangerousFile.
            return FileOrder(id, title, client, avatar, OrderKind.Invoice, 2, 260, 45, 480,
                "Поставщик прислал счёт, но он выглядит непривычно.",
                "Добрый день. Заказываю материалы для мастерской, поставщик прислал вот такой счёт. Обычно у них PDF, а здесь компьютер пишет что-то про приложение. Я закрыл. Можете проверить? Таблица с заказом тоже во вложении, её не потеряйте.",
                "Хорошо, что не открыл. Связался с поставщиком по старому номеру — это письмо вообще не от них. Спасибо.", files,
                ReportConclusion.DangerousFile);
        }

        /// <summary>
        /// Three sessions handed to AccountOrder, which builds goals and facts only for sessions
        /// whose BelongsToOwner is false. The full list, owned sessions included, is still stored
        /// on the order.
        /// </summary>
        private static OrderData CreateShopAccount()
        {
            const string id = "shop_account";
            const string title = "Кто меняет цены?";
            const string client = "Олег";
            const string avatar = "buyer";
            List<SessionData> sessions = new List<SessionData>
            {
                new SessionData("office", "Windows · Chrome", "Сегодня, 18:48",
                    "Да, рабочий компьютер, это мой вход.", true),
                new SessionData("assistant", "macOS · Safari", "Сегодня, 18:50",
                    "Это ноутбук помощницы, она сидит рядом. Всё нормально.", true),
                new SessionData("unknown", "Linux · Firefox", "Сегодня, 18:56",
                    "Такого компьютера у нас нет. Никто из нас с него не заходил.", false)
            };
            // Day 2, reward 290, experience 50, duration 540. The conclusion is fixed to
            // UnauthorizedAccess by AccountOrder.
            return AccountOrder(id, title, client, avatar, OrderKind.ShopAccount, 2, 290, 50, 540,
                "В нашем магазине сами собой поменялись цены на несколько товаров.",
                "Привет. У нас маленький интернет-магазин. Сегодня у пары товаров оказались странные цены. Я их не менял, помощница тоже. Похоже, кто-то ещё заходит в кабинет. Поможете разобраться?",
                "Нашёл эти изменения в журнале. Теперь доступ только у нас. Спасибо, а то мы уже друг на друга косились.",
                sessions);
        }

        /// <summary>
        /// Built entirely by LinkOrder, so its facts, required ids, six goals and FraudulentLink
        /// conclusion come from that shared template. The LinkData id cloud becomes the target of
        /// every goal and fact.
        /// </summary>
        private static OrderData CreateCloudNotice()
        {
            // Day 2, reward 270, experience 45, duration 480.
            return LinkOrder("cloud_notice", "Фотографии удалят?", "Соня", "artist",
                OrderKind.CloudNotice, 2, 270, 45, 480,
                "Пришло письмо, что облако удалит мои фотографии. Не знаю, верить ли.",
                "Привет! Пришло письмо от облака: якобы место закончилось и фотографии удалят. По кнопке открывается https://cloud-space.test/restore. У меня там семейные фото, немного паникую. Можешь посмотреть?",
                "Уф, в настоящем облаке всё на месте. Спасибо, уже хотела вводить карту.",
                new LinkData("cloud", "https://cloud-space.test/restore", "https://pay.cloud-space.test",
                    "Чтобы сохранить фотографии, укажите банковскую карту и код из SMS. Иначе файлы будут удалены.",
                    "https://cloudbox.test",
                    "Использовано 2 ГБ из 10 ГБ. Все фотографии доступны. Оплата и подтверждение карты не требуются.", "CloudBox"));
        }

        /// <summary>
        /// Another FileOrder case with conclusion NoKnownThreats that includes an Application file.
        /// FileOrder branches on IsDangerous rather than on FileKind, so an executable is not sent
        /// to quarantine merely for being one.
        /// </summary>
        private static OrderData CreateBackup()
        {
            const string id = "backup";
            const string title = "Старая резервная копия";
            const string client = "Павел";
            const string avatar = "workshop_owner";
            // Both files are constructed with both flags false.
            List<FileData> files = new List<FileData>
            {
                new FileData("backup_archive", "документы.zip", FileKind.Archive,
                    "Архив с текстовыми документами и фотографиями.",
                    "В архиве нет исполняемых вложений. Известных угроз не обнаружено.", false, false),
                new FileData("utility", "backup-tool.exe", FileKind.Application,
                    "Подписанная утилита резервного копирования. Расширение EXE соответствует назначению.",
                    "Работает только с выбранным архивом. Не читает учётные данные и не отправляет сведения наружу. Известных угроз не обнаружено.",
                    false, false)
            };
            // Day 3, reward 280, experience 45, duration 480.
            return FileOrder(id, title, client, avatar, OrderKind.Backup, 3, 280, 45, 480,
                "Нашёл резервную копию и программу для неё. Хочу проверить перед восстановлением.",
                "Здравствуйте. Переношу старые документы на новый компьютер. Нашёл архив и утилиту, которую когда-то скачивал для резервных копий. Название уже забыл. Проверите оба файла? Не хочется удалить нужное из-за подозрений.",
                "Спасибо за проверку! Документы восстановились. Рад, что ничего не пришлось выбрасывать.", files,
                ReportConclusion.NoKnownThreats);
        }

        /// <summary>
        /// The second LinkOrder case. It gets the same fact ids address, request and cabinet as the
        /// cloud order, so those ids repeat across orders and are distinct only within each order.
        /// </summary>
        private static OrderData CreateGiveaway()
        {
            // Day 3, reward 300, experience 50, duration 480.
            return LinkOrder("giveaway", "Кажется, я что-то выиграл", "Кирилл", "student",
                OrderKind.Giveaway, 3, 300, 50, 480,
                "Написали, что выиграл наушники. Для получения предлагают перейти по ссылке.",
                "Привет! Участвовал недавно в розыгрыше. Сегодня написали, что выиграл: https://sound-gifts.test/prize. Но аккаунт какой-то новый. Может, это реально от магазина? Посмотришь?",
                "Написал магазину через их страницу — розыгрыш ещё не закончился. Спасибо, что проверил.",
                new LinkData("prize", "https://sound-gifts.test/prize", "https://payment.sound-gifts.test",
                    "Ваш приз зарезервирован. Оплатите страховку доставки и подтвердите платёж банковским кодом.",
                    "https://soundshop.test",
                    "Результаты розыгрыша пока не опубликованы. Победителям не требуется оплачивать страховку.", "SoundShop"));
        }

        /// <summary>
        /// Four sessions handed to AccountOrder; two are constructed with the final flag false.
        /// Goal and fact counts depend on how many report BelongsToOwner as false, as worked out at
        /// AccountOrder.
        /// </summary>
        private static OrderData CreatePhotoAccount()
        {
            const string id = "photo_account";
            const string title = "Мой профиль рекламирует крипту";
            const string client = "Аня";
            const string avatar = "artist";
            List<SessionData> sessions = new List<SessionData>
            {
                new SessionData("phone", "iOS · Safari", "Сегодня, 18:54", "Да, это мой телефон, сейчас с него пишу.", true),
                new SessionData("tablet", "iPadOS · Safari", "Вчера, 21:30", "Мой планшет, вчера выбирала фотографии.", true),
                new SessionData("foreign_pc", "Windows · Edge", "Сегодня, 18:51", "Компьютера с Windows у меня нет, это не я.", false),
                new SessionData("foreign_mobile", "Android · Chrome", "Сегодня, 18:57", "И Android у меня нет. Этот вход тоже чужой.", false)
            };
            // Day 3, reward 340, experience 60, duration 600.
            return AccountOrder(id, title, client, avatar, OrderKind.PhotoAccount, 3, 340, 60, 600,
                "Друзья получают от меня сообщения, которых я не писала.",
                "Привет. У меня профиль с фотографиями, а друзья говорят, что я рассылаю им какую-то рекламу крипты. Сама ничего не отправляла. Пароль у меня такой же, как на старом форуме... Поможешь вернуть всё в порядок?",
                "Отлично, новые сообщения больше не появляются. Друзей предупредила. Теперь у профиля отдельный пароль. Спасибо!",
                sessions);
        }

        /// <summary>
        /// Combines three files and one link in a single order. Its nine goals run in a fixed
        /// order: the three link checks, then collecting the link fact, then the file scan, its
        /// fact and the quarantine, and finally keep goals for the two other files.
        /// </summary>
        private static OrderData CreateStudio()
        {
            // Only the plugin file gets a scan goal and a fact. The contract and the sketch
            // receive keep goals only, unlike FileOrder, which would give every file four goals.
            List<FileData> files = new List<FileData>
            {
                new FileData("plugin", "studio-update.exe", FileKind.Application,
                    "Программа из письма якобы обновляет редактор студии.",
                    "Создаёт скрытый внешний доступ и пытается выгрузить сохранённые пароли.", true, false),
                new FileData("contract", "договор.pdf", FileKind.Document, "Подписанный договор с заказчиком.",
                    "Известных угроз не обнаружено.", false, false),
                new FileData("sketch", "эскиз.png", FileKind.Image, "Эскиз для текущего проекта.",
                    "Известных угроз не обнаружено.", false, false, "illustration_01")
            };
            // Goals and facts refer to update.Id instead of repeating a literal, so the link id is
            // written once. The file id plugin, by contrast, is repeated as a literal and must
            // match the FileData id.
            LinkData update = new LinkData("update_site", "https://studio-updates.test/plugin", "",
                "Для открытия проекта установите обязательное обновление из вложения.", "https://studioeditor.test",
                "Актуальная версия установлена. Обновления доступны только внутри редактора, вложения из писем не используются.", "Studio Editor");
            // The official_update fact unlocks on TrustedPageViewed for the link, and
            // remote_access unlocks on FileScanned for the plugin file. Both are listed as
            // required below.
            List<EvidenceData> evidence = new List<EvidenceData>
            {
                new EvidenceData("official_update", "Сервис не требует вложение из письма", update.Id, ConditionType.TrustedPageViewed, update.Id),
                new EvidenceData("remote_access", "Скрытый доступ и отправка паролей", "plugin", ConditionType.FileScanned, "plugin")
            };
            // Link goals use the links help topic and file goals the files topic, matching the
            // area each goal belongs to.
            List<ObjectiveData> goals = new List<ObjectiveData>
            {
                Goal("Проверить адрес обновления", ConditionType.LinkAnalyzed, update.Id, ApplicationType.Link, "links"),
                Goal("Изучить страницу из письма", ConditionType.LinkPageViewed, update.Id, ApplicationType.Browser, "links"),
                Goal("Сверить обновление с настоящим сервисом", ConditionType.TrustedPageViewed, update.Id, ApplicationType.Browser, "links"),
                Goal("Добавить ответ настоящего сервиса", ConditionType.EvidenceCollected, "official_update", ApplicationType.Link, "links"),
                Goal("Проверить studio-update.exe", ConditionType.FileScanned, "plugin", ApplicationType.Scan, "files"),
                Goal("Добавить результат анализа программы", ConditionType.EvidenceCollected, "remote_access", ApplicationType.Scan, "files"),
                Goal("Изолировать опасное обновление", ConditionType.FileQuarantined, "plugin", ApplicationType.Scan, "files"),
                Goal("Сохранить договор", ConditionType.FileAvailable, "contract", ApplicationType.Files, "files"),
                Goal("Сохранить эскиз", ConditionType.FileAvailable, "sketch", ApplicationType.Files, "files")
            };
            // Arguments follow the OrderData order used throughout this class: reward 420,
            // experience 80, duration 660, conclusion DangerousFile, then files, a one-item link
            // list, null sessions, facts, required ids, goals and day 3.
            return new OrderData("studio", "Письмо для всей студии", "Лера", "artist",
                "В студии получили письмо с обновлением редактора. Коллеги хотят его поставить.",
                "Привет, это снова я. В студию пришло письмо: для нового проекта нужно обновление редактора. Коллеги спрашивают, ставить ли его. Мне это напомнило тот просмотрщик. Вот ссылка и вложения. Посмотришь? Договор и эскиз нам нужны для работы.",
                "Спасибо! Предупредила всю студию, программу никто не запускал. Теперь знаю, кому написать, когда что-то выглядит странно :)",
                OrderKind.Studio, 420, 80, 660, ReportConclusion.DangerousFile,
                files, new List<LinkData> { update }, null, evidence,
                new List<string> { "official_update", "remote_access" }, goals, 3);
        }

        /// <summary>
        /// Expands each file into one fact and four goals: properties, scan, collect the fact, then
        /// keep or quarantine. Two files therefore yield eight goals and two required facts, in
        /// file order. An empty list produces an order with no goals and no required facts.
        /// </summary>
        private static OrderData FileOrder(string id, string title, string client, string avatar, OrderKind kind,
            int day, int reward, int experience, int duration, string description, string opening, string success,
            List<FileData> files, ReportConclusion conclusion)
        {
            List<EvidenceData> evidence = new List<EvidenceData>();
            List<string> required = new List<string>();
            List<ObjectiveData> goals = new List<ObjectiveData>();
            foreach (FileData file in files)
            {
                // The fact id is derived from the file id, so file ids must be unique within the
                // list or two facts would share an id. For example, file bill gives bill_analysis.
                string evidenceId = file.Id + "_analysis";
                // The goal text is the fixed prefix joined to the file's display name, so each
                // file's goals can be told apart in the list.
                goals.Add(Goal("Изучить свойства: " + file.Name, ConditionType.FilePropertiesViewed, file.Id, ApplicationType.Files, "files"));
                goals.Add(Goal("Проверить: " + file.Name, ConditionType.FileScanned, file.Id, ApplicationType.Scan, "files"));
                // The fact unlocks on FileScanned for the same file. Its label starts with a
                // danger prefix only when IsDangerous is true.
                evidence.Add(new EvidenceData(evidenceId,
                    file.IsDangerous ? "Опасное поведение: " + file.Name : "Результат проверки: " + file.Name,
                    file.Id, ConditionType.FileScanned, file.Id));
                // Every file's fact is required, harmless files included, so the report needs one
                // finding per file.
                required.Add(evidenceId);
                // The collect goal targets the fact id rather than the file id, which links it to
                // the fact just added.
                goals.Add(Goal("Добавить анализ: " + file.Name, ConditionType.EvidenceCollected, evidenceId, ApplicationType.Scan, "files"));
                // The last goal depends on IsDangerous. A dangerous file must end quarantined, any
                // other must stay available, and the text prefix and the app follow the same flag.
                goals.Add(Goal((file.IsDangerous ? "Изолировать: " : "Сохранить: ") + file.Name,
                    file.IsDangerous ? ConditionType.FileQuarantined : ConditionType.FileAvailable, file.Id,
                    file.IsDangerous ? ApplicationType.Scan : ApplicationType.Files, "files"));
            }
            // Links and sessions are passed as null rather than as empty lists.
            return new OrderData(id, title, client, avatar, description, opening, success, kind, reward,
                experience, duration, conclusion, files, null, null, evidence, required, goals, day);
        }

        /// <summary>
        /// Wraps one link in the standard six-goal template: analyse the address, view the sent
        /// page, view the trusted page, then collect three facts. The fact ids are fixed strings
        /// and are not derived from link.Id.
        /// </summary>
        private static OrderData LinkOrder(string id, string title, string client, string avatar, OrderKind kind,
            int day, int reward, int experience, int duration, string description, string opening, string success,
            LinkData link)
        {
            // Two facts unlock on TrustedPageViewed and one on LinkPageViewed, all for the same
            // link. The LinkAnalyzed goal has no fact tied to it.
            List<EvidenceData> evidence = new List<EvidenceData>
            {
                new EvidenceData("address", "Адрес отличается от настоящего сервиса", link.Id, ConditionType.TrustedPageViewed, link.Id),
                new EvidenceData("request", "Страница требует банковские данные и код", link.Id, ConditionType.LinkPageViewed, link.Id),
                new EvidenceData("cabinet", "В настоящем сервисе нет такого требования", link.Id, ConditionType.TrustedPageViewed, link.Id)
            };
            // All three facts are required, so the report needs every one of them.
            List<string> required = new List<string> { "address", "request", "cabinet" };
            List<ObjectiveData> goals = new List<ObjectiveData>
            {
                Goal("Проверить адрес и перенаправление", ConditionType.LinkAnalyzed, link.Id, ApplicationType.Link, "links"),
                Goal("Изучить присланную страницу", ConditionType.LinkPageViewed, link.Id, ApplicationType.Browser, "links"),
                Goal("Открыть настоящий сервис из закладки", ConditionType.TrustedPageViewed, link.Id, ApplicationType.Browser, "links"),
                Goal("Добавить расхождение адресов", ConditionType.EvidenceCollected, "address", ApplicationType.Link, "links"),
                Goal("Добавить запрос банковского кода", ConditionType.EvidenceCollected, "request", ApplicationType.Link, "links"),
                Goal("Добавить проверку настоящего сервиса", ConditionType.EvidenceCollected, "cabinet", ApplicationType.Link, "links")
            };
            // The conclusion is always FraudulentLink, and files and sessions are null. A case that
            // needs files alongside a link has to be built by hand, as CreateStudio does.
            return new OrderData(id, title, client, avatar, description, opening, success, kind, reward,
                experience, duration, ReportConclusion.FraudulentLink, null, new List<LinkData> { link }, null,
                evidence, required, goals, day);
        }

        /// <summary>
        /// Builds goals in the order: review the login log, then for each session not owned by the
        /// client confirm, collect and revoke, then password and second factor. With n such
        /// sessions it yields 3 + 3n goals and n required facts. Two foreign sessions give nine
        /// goals and two facts; if every session is owned, only three goals remain.
        /// </summary>
        private static OrderData AccountOrder(string id, string title, string client, string avatar, OrderKind kind,
            int day, int reward, int experience, int duration, string description, string opening, string success,
            List<SessionData> sessions)
        {
            List<EvidenceData> evidence = new List<EvidenceData>();
            List<string> required = new List<string>();
            List<ObjectiveData> goals = new List<ObjectiveData>
            {
                Goal("Изучить журнал входов", ConditionType.SessionsReviewed, "", ApplicationType.Guard, "accounts")
            };
            foreach (SessionData session in sessions)
            {
                // Owned sessions get no fact and no goal, yet they stay in the list passed to
                // OrderData.
                if (session.BelongsToOwner)
                {
                    continue;
                }
                // The fact id is derived from the session id, for example unknown gives
                // unknown_reply, so session ids must differ within the list.
                string evidenceId = session.Id + "_reply";
                // The fact unlocks on ForeignSessionConfirmed for this session, which is also the
                // condition of the first goal added for it.
                evidence.Add(new EvidenceData(evidenceId, "Владелец не подтвердил: " + session.Device,
                    session.Id, ConditionType.ForeignSessionConfirmed, session.Id));
                required.Add(evidenceId);
                goals.Add(Goal("Уточнить вход: " + session.Device, ConditionType.ForeignSessionConfirmed, session.Id,
                    ApplicationType.Guard, "accounts"));
                goals.Add(Goal("Добавить ответ: " + session.Device, ConditionType.EvidenceCollected, evidenceId,
                    ApplicationType.Guard, "accounts"));
                // Revoking comes after confirming and collecting in the goal list, so each foreign
                // session's three goals stay grouped together.
                goals.Add(Goal("Закрыть чужой вход: " + session.Device, ConditionType.SessionRevoked, session.Id,
                    ApplicationType.Guard, "accounts"));
            }
            // Password and second-factor goals are added once, after the loop, whatever the number
            // of sessions.
            goals.Add(Goal("Установить уникальный пароль", ConditionType.PasswordChanged, "", ApplicationType.Guard, "accounts"));
            goals.Add(Goal("Включить подтверждение входа", ConditionType.SecondFactorEnabled, "", ApplicationType.Guard, "accounts"));
            // Files and links are null, and the conclusion is always UnauthorizedAccess.
            return new OrderData(id, title, client, avatar, description, opening, success, kind, reward,
                experience, duration, ReportConclusion.UnauthorizedAccess, null, null, sessions, evidence,
                required, goals, day);
        }

        /// <summary>
        /// Returns new instances of all twelve orders, with the tutorial first. They are grouped by
        /// their day argument: four orders for day 1, four for day 2 and four for day 3, each group
        /// in the order listed.
        /// </summary>
        public static List<OrderData> Create()
        {
            return new List<OrderData>
            {
                CreateTutorial(),
                CreateDelivery(),
                CreateWorkshop(),
                CreatePortfolio(),
                CreateResume(),
                CreateInvoice(),
                CreateShopAccount(),
                CreateCloudNotice(),
                CreateBackup(),
                CreateGiveaway(),
                CreatePhotoAccount(),
                CreateStudio()
            };
        }

        /// <summary>
        /// Rebuilds one order by kind, each call creating a new instance, so changes made to an
        /// earlier copy are not carried over.
        /// </summary>
        public static OrderData Create(OrderKind kind)
        {
            switch (kind)
            {
                case OrderKind.Delivery: return CreateDelivery();
                case OrderKind.Workshop: return CreateWorkshop();
                case OrderKind.Portfolio: return CreatePortfolio();
                case OrderKind.Resume: return CreateResume();
                case OrderKind.Invoice: return CreateInvoice();
                case OrderKind.ShopAccount: return CreateShopAccount();
                case OrderKind.CloudNotice: return CreateCloudNotice();
                case OrderKind.Backup: return CreateBackup();
                case OrderKind.Giveaway: return CreateGiveaway();
                case OrderKind.PhotoAccount: return CreatePhotoAccount();
                case OrderKind.Studio: return CreateStudio();
                // The tutorial has no case of its own. It and any kind without a case fall to
                // default, so an unlisted kind returns the tutorial rather than an error.
                default: return CreateTutorial();
            }
        }

        /// <summary>
        /// Thin wrapper over the ObjectiveData constructor that keeps the argument order text,
        /// condition, target id, app and help topic. In this class the help topic is always files,
        /// links or accounts.
        /// </summary>
        private static ObjectiveData Goal(string text, ConditionType type, string target, ApplicationType app, string help)
        {
            return new ObjectiveData(text, type, target, app, help);
        }

        /// <summary>
        /// Written by hand instead of through FileOrder. Only the dangerous file gets properties,
        /// scan and quarantine goals and two facts; the document and the cover get only keep goals
        /// and no facts.
        /// </summary>
        private static OrderData CreateTutorial()
        {
            const string id = TutorialId;
            const string title = "Перед защитой проекта";
            const string client = "Миша";
            const string avatar = "student";

            List<FileData> files = new List<FileData>
            {
                new FileData("project", "проект.pdf.exe", FileKind.Application,
                    "Значок похож на PDF, но настоящий тип — приложение.",
                    "Попытка прочитать сохранённые учётные данные и отправить их наружу.", true, true),
                new FileData("text", "текст.pdf", FileKind.Document, "Документ школьного проекта.",
                    "Известных угроз в рамках проверки не обнаружено.", false, false, "school_document"),
                new FileData("cover", "обложка.png", FileKind.Image, "Обложка проекта.",
                    "Известных угроз в рамках проверки не обнаружено.", false, false, "school_cover")
            };

            // The disguise fact unlocks on FilePropertiesViewed, so viewing the properties is
            // needed in addition to the scan. The credentials fact unlocks on FileScanned.
            List<EvidenceData> evidence = new List<EvidenceData>
            {
                new EvidenceData("disguise", "Маскировка под PDF", "project", ConditionType.FilePropertiesViewed, "project"),
                new EvidenceData("credentials", "Чтение и отправка учётных данных", "project", ConditionType.FileScanned, "project")
            };

            // The two collect goals come before quarantine, so both facts are gathered before the
            // file is isolated.
            List<ObjectiveData> goals = new List<ObjectiveData>
            {
                Goal("Изучить свойства проект.pdf.exe", ConditionType.FilePropertiesViewed, "project", ApplicationType.Files, "files"),
                Goal("Выполнить анализ файла", ConditionType.FileScanned, "project", ApplicationType.Scan, "files"),
                Goal("Собрать факт о маскировке", ConditionType.EvidenceCollected, "disguise", ApplicationType.Scan, "files"),
                Goal("Добавить результаты анализа", ConditionType.EvidenceCollected, "credentials", ApplicationType.Scan, "files"),
                Goal("Изолировать опасный файл", ConditionType.FileQuarantined, "project", ApplicationType.Scan, "files"),
                Goal("Сохранить текст.pdf", ConditionType.FileAvailable, "text", ApplicationType.Files, "files"),
                Goal("Сохранить обложка.png", ConditionType.FileAvailable, "cover", ApplicationType.Files, "files")
            };

            // Day 1, reward 120, experience 20. It is the only order here passing a duration of 0.
            return new OrderData(id, title, client, avatar,
                "Друг скинул файлы для школьного проекта. С одним из них что-то не так, можешь посмотреть?",
                "Привет! Друг скинул мне файлы для школьного проекта. Один выглядит как PDF, но я его пока не открывал — что-то смущает. Можешь глянуть? Текст и обложка там тоже лежат, они мне нужны.",
                "Ого, хорошо, что спросил. Спасибо! Остальные файлы заберу для проекта.",
                OrderKind.Tutorial, 120, 20, 0, ReportConclusion.DangerousFile,
                files, null, null, evidence, new List<string> { "disguise", "credentials" }, goals, 1);
        }

        /// <summary>
        /// Has the same layout as LinkOrder but its own fact ids, domain, secret and official. The
        /// unlock conditions follow the same sequence: trusted page, sent page, trusted page.
        /// </summary>
        private static OrderData CreateDelivery()
        {
            const string id = DeliveryId;
            const string title = "Подарок оказался платным";
            const string client = "Алексей";
            const string avatar = "buyer";

            List<LinkData> links = new List<LinkData>
            {
                new LinkData("delivery_link", "https://parcel-help.test/delivery", "https://pay.parcel-help.test",
                    "Доставка приостановлена. Подтвердите доплату и введите код из банковского сообщения.", "https://parcel.test",
                    "Отправление находится в пути. Доплата не требуется.", "Parcel")
            };

            // The link id is repeated as a literal in every fact and goal, so it must stay in step
            // with the LinkData id above.
            List<EvidenceData> evidence = new List<EvidenceData>
            {
                new EvidenceData("domain", "Адрес не совпадает со службой", "delivery_link", ConditionType.TrustedPageViewed, "delivery_link"),
                new EvidenceData("secret", "Запрос банковского кода", "delivery_link", ConditionType.LinkPageViewed, "delivery_link"),
                new EvidenceData("official", "В кабинете нет доплаты", "delivery_link", ConditionType.TrustedPageViewed, "delivery_link")
            };

            List<ObjectiveData> goals = new List<ObjectiveData>
            {
                Goal("Проверить адрес и перенаправление", ConditionType.LinkAnalyzed, "delivery_link", ApplicationType.Link, "links"),
                Goal("Изучить требования страницы", ConditionType.LinkPageViewed, "delivery_link", ApplicationType.Browser, "links"),
                Goal("Открыть настоящий кабинет из закладки", ConditionType.TrustedPageViewed, "delivery_link", ApplicationType.Browser, "links"),
                Goal("Добавить расхождение адресов", ConditionType.EvidenceCollected, "domain", ApplicationType.Link, "links"),
                Goal("Добавить запрос секретного кода", ConditionType.EvidenceCollected, "secret", ApplicationType.Link, "links"),
                Goal("Добавить проверку настоящего кабинета", ConditionType.EvidenceCollected, "official", ApplicationType.Link, "links")
            };

            // Day 1, reward 180, experience 30, duration 360. Files and sessions are null, and the
            // single link goes in the links argument.
            return new OrderData(id, title, client, avatar,
                "Пришла смска с просьбой доплатить за посылку. Это вообще нормально?",
                "Привет. Жду посылку, и тут смска: надо доплатить за доставку. Вроде всё уже оплатил. Вот ссылка: https://parcel-help.test/delivery. Это нормально или лучше не лезть?",
                "Да, в приложении посылка нашлась. Спасибо, а я уже почти собрался платить.",
                OrderKind.Delivery, 180, 30, 360, ReportConclusion.FraudulentLink,
                null, links, null, evidence, new List<string> { "domain", "secret", "official" }, goals, 1);
        }

        /// <summary>
        /// Hand-built counterpart of AccountOrder for one foreign session, with goals in the same
        /// order. The difference is the fact id owner_reply, which is not derived from the session
        /// id.
        /// </summary>
        private static OrderData CreateWorkshop()
        {
            const string id = WorkshopId;
            const string title = "Странные сообщения клиентам";
            const string client = "Дмитрий";
            const string avatar = "workshop_owner";

            List<SessionData> sessions = new List<SessionData>
            {
                new SessionData("computer", "Windows · Chrome", "Сегодня, 18:55", "Ага, это рабочий компьютер. Я сейчас за ним.", true),
                new SessionData("laptop", "Windows · Firefox", "Вчера, 20:10", "Это мой ноутбук. Вчера вечером из дома заходил.", true),
                new SessionData("foreign", "Android · Chrome", "Сегодня, 18:52", "Нет, с телефона не заходил. И никому аккаунт не давал.", false)
            };

            // This fact targets the session id foreign, which has to match the SessionData built
            // above.
            List<EvidenceData> evidence = new List<EvidenceData>
            {
                new EvidenceData("owner_reply", "Владелец не подтвердил вход", "foreign", ConditionType.ForeignSessionConfirmed, "foreign")
            };

            List<ObjectiveData> goals = new List<ObjectiveData>
            {
                Goal("Изучить активные сеансы", ConditionType.SessionsReviewed, "", ApplicationType.Guard, "accounts"),
                Goal("Уточнить подозрительный вход у клиента", ConditionType.ForeignSessionConfirmed, "foreign", ApplicationType.Guard, "accounts"),
                Goal("Добавить ответ владельца в отчёт", ConditionType.EvidenceCollected, "owner_reply", ApplicationType.Guard, "accounts"),
                Goal("Завершить чужой сеанс", ConditionType.SessionRevoked, "foreign", ApplicationType.Guard, "accounts"),
                Goal("Установить уникальный пароль", ConditionType.PasswordChanged, "", ApplicationType.Guard, "accounts"),
                Goal("Включить дополнительную защиту", ConditionType.SecondFactorEnabled, "", ApplicationType.Guard, "accounts")
            };

            // Day 1, reward 220, experience 40, duration 480. Files and links are null, and the
            // sessions go in the third collection slot.
            return new OrderData(id, title, client, avatar,
                "От нашей мастерской кто-то пишет клиентам. Мы ничего такого не отправляли.",
                "Здравствуйте. У меня небольшая мастерская. Сегодня клиент прислал скрин: ему что-то писали от нашего аккаунта. Я этого не отправлял. Можете посмотреть, что случилось?",
                "Спасибо вам. Уже предупредил клиентов, что это писал не я. Теперь спокойнее.",
                OrderKind.Workshop, 220, 40, 480, ReportConclusion.UnauthorizedAccess,
                null, null, sessions, evidence, new List<string> { "owner_reply" }, goals, 1);
        }

        /// <summary>
        /// Combines one link and four files. The goals run through the link checks and the link
        /// fact, then the executable's scan, its fact and its quarantine, and finally keep goals
        /// for the three images, which get no facts or scan goals.
        /// </summary>
        private static OrderData CreatePortfolio()
        {
            const string id = PortfolioId;
            const string title = "Непонятная программа в архиве";
            const string client = "Лера";
            const string avatar = "artist";

            List<FileData> files = new List<FileData>
            {
                new FileData("viewer", "просмотрщик.exe", FileKind.Application,
                    "Обещает открыть новый формат портфолио.",
                    "Чтение сохранённых учётных данных и попытка внешней отправки.", true, false),
                new FileData("image_1", "иллюстрация_01.png", FileKind.Image, "Работа художника.",
                    "Известных угроз не обнаружено.", false, false, "illustration_01"),
                new FileData("image_2", "иллюстрация_02.jpg", FileKind.Image, "Работа художника.",
                    "Известных угроз не обнаружено.", false, false, "illustration_02"),
                new FileData("cover", "обложка.png", FileKind.Image, "Обложка портфолио.",
                    "Известных угроз не обнаружено.", false, false, "portfolio_cover")
            };

            List<LinkData> links = new List<LinkData>
            {
                new LinkData("viewer_site", "https://artbox-tools.test/viewer", "",
                    "Новый формат ArtBox требует установки специального просмотрщика.", "https://artbox.test",
                    "Портфолио использует PNG и JPG. Дополнительный просмотрщик не требуется.", "ArtBox")
            };

            // One fact comes from the trusted page and one from scanning the executable, so the
            // link check and the file check each feed a required fact.
            List<EvidenceData> evidence = new List<EvidenceData>
            {
                new EvidenceData("source", "Просмотрщик не нужен", "viewer_site", ConditionType.TrustedPageViewed, "viewer_site"),
                new EvidenceData("viewer_analysis", "Чтение и отправка учётных данных", "viewer", ConditionType.FileScanned, "viewer")
            };

            List<ObjectiveData> goals = new List<ObjectiveData>
            {
                Goal("Проверить ссылку на просмотрщик", ConditionType.LinkAnalyzed, "viewer_site", ApplicationType.Link, "links"),
                Goal("Изучить присланную страницу", ConditionType.LinkPageViewed, "viewer_site", ApplicationType.Browser, "links"),
                Goal("Сверить требование через настоящий сервис", ConditionType.TrustedPageViewed, "viewer_site", ApplicationType.Browser, "links"),
                Goal("Добавить проверку источника", ConditionType.EvidenceCollected, "source", ApplicationType.Link, "links"),
                Goal("Проверить просмотрщик.exe", ConditionType.FileScanned, "viewer", ApplicationType.Scan, "files"),
                Goal("Добавить результаты анализа", ConditionType.EvidenceCollected, "viewer_analysis", ApplicationType.Scan, "files"),
                Goal("Поместить просмотрщик в карантин", ConditionType.FileQuarantined, "viewer", ApplicationType.Scan, "files"),
                Goal("Сохранить иллюстрацию 01", ConditionType.FileAvailable, "image_1", ApplicationType.Files, "files"),
                Goal("Сохранить иллюстрацию 02", ConditionType.FileAvailable, "image_2", ApplicationType.Files, "files"),
                Goal("Сохранить обложку", ConditionType.FileAvailable, "cover", ApplicationType.Files, "files")
            };

            // The only case here concluding MaliciousViewer. Both the link fact and the file fact are
            // required.
            return new OrderData(id, title, client, avatar,
                "В архив с моими работами положили какую-то программу. Не понимаю, зачем она там.",
                "Привет! Мне собрали архив с рисунками, а внутри ещё какая-то программа. Сказали, без неё работы не открыть: https://artbox-tools.test/viewer. Я пока не запускала. Можешь посмотреть? Рисунки очень не хочется потерять.",
                "Фух, спасибо! Уже думала, придётся всё собирать заново. Держи маленькую открытку от меня :)",
                OrderKind.Portfolio, 300, 60, 600, ReportConclusion.MaliciousViewer,
                files, links, null, evidence, new List<string> { "source", "viewer_analysis" }, goals, 1);
        }
    }
}
