/*
 * Supplies fixed training articles keyed by a string id. Ids lists the four known keys, and Title
 * and Body map a key to its heading and its text through switch expressions. An unknown id gives
 * an empty title but a not-found message as the body.
 */
namespace FixOS.Data{
/// <summary>
/// Учебные заметки. В них только описание рабочей практики:
/// без реальных вирусов, адресов, персональных данных и учётных записей.
/// </summary>
public static class DefaultNotes{
 /// <summary>
 /// Title and Body match on literal strings and never read this array, so a new article needs its
 /// key added in all three places.
 /// </summary>
 public static readonly string[] Ids={"files","links","accounts","support"};
 /// <summary>
 /// The match is exact and case-sensitive; a null id matches no constant and falls to the discard
 /// arm, giving "".
 /// </summary>
 public static string Title(string id)=>id switch{
  "files"=>"Файлы и вложения",
  "links"=>"Ссылки и сайты",
  "accounts"=>"Аккаунты и сеансы",
  "support"=>"Сообщения поддержки",
  _=>""
 };
 /// <summary>
 /// Each body holds four numbered steps and then a closing caution after a blank line, all joined
 /// with \n.
 /// </summary>
 public static string Body(string id)=>id switch{
  "files"=>"1. Сравни обещанный тип с полным именем и свойствами файла.\n2. Проверь поведение в FixScan.\n3. Добавь подтверждённые факты в отчёт.\n4. Изолируй опасный файл, сохрани полезные материалы.\n\nРасширение .exe само по себе не доказывает вредоносность.",
  "links"=>"1. Проверь домен и перенаправления в FixLink.\n2. Прочитай требования страницы.\n3. Открой известный адрес из закладки и сравни сведения.\n4. Сделай вывод по нескольким подтверждениям.\n\nHTTPS описывает соединение, но не подтверждает честность сайта.",
  "accounts"=>"1. Посмотри устройства и время входов.\n2. Уточни сеансы у владельца.\n3. Закрой подтверждённый чужой доступ.\n4. Установи уникальный пароль и включи дополнительную защиту.\n\nОдин город или IP не доказывает взлом.",
  "support"=>"1. Не передавай секретный код из-за давления в чате.\n2. Проверь обращение через известный центр помощи.\n3. Сообщи о мошенничестве, заблокируй отправителя, проверь свои сеансы.\n4. После ошибки отзови чужой доступ, замени пароль и проверь защиту.\n\nИмя и аватарка поддержки не подтверждают полномочия.",
  _=>"Статья не найдена"
 };
}}
