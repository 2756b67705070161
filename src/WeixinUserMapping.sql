create table WeixinUserMapping(openid nvarchar(100) not null, userid nvarchar(100) not null)
